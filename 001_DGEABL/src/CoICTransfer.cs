/*
 * Models one inventory transfer: a header with ship-to, warehouse and note fields, plus a list of
 * detail lines, each split across one or more bins. Load fills the object from the transfer
 * tables, and CreateFromTransferOrder and CreateFromRTVPO build unsaved lines from a transfer
 * order or a purchase order. Save checks every line and then, inside one transaction, assigns a
 * number and ID, inserts the header, lines and bins, updates assets and runs the posting
 * procedures. Void loads a transfer, flips its signs through SetForVoid, saves the result as a new
 * transfer and points the original at it. The equipment tracking list is built lazily from the
 * serialized lines and is written by Save only when it has been built.
 */
using System;
using System.Diagnostics;
using DG.DB.Utils;
using static DG.DB.Utils.Core;
using DG.Utils;
using DG.Exceptions;
using DG.DB;

namespace DG.EA.BL
{
	/// <summary>
	/// Summary description for CoICTransfer.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoICTransfer_NET.CoICTransfer")]
	public class CoICTransfer : IShipTo
	{
		#region constants
		const string ME_NAME = "CoICTransfer";
		#endregion

		#region logical fields
		/// <summary>
		/// Void sets this to "(Next)" before saving. Save replaces it with a registry counter value
		/// only when Consts.IsNextRegCounterKey accepts the current value, and otherwise stores it
		/// as given.
		/// </summary>
		public string TransferNumber { get; set; } = string.Empty;
		/// <summary>
		/// IDNull and DateNull are the "not set" defaults. Later code compares against IDNull to
		/// decide, for example, whether a line carries an asset or whether Void must load first.
		/// </summary>
		public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public DateTime TransDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public int DatePeriod { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int Period { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string Description { get; set; } = string.Empty;

		public int PicketID { get; set; } = DG.DB.Utils.Basic.IDNull;

		/// <summary>
		/// The ShipTo backing fields are plain stores, and their setters do no checking. Load fills
		/// every one of them except ShipToAttn, and Save writes all of them to the ICTransfers row.
		/// </summary>
		private int _nShipToTypeID = DG.DB.Utils.Basic.IDNull;
		public int ShipToTypeID
		{
			get{ return _nShipToTypeID; }
			set
			{
				_nShipToTypeID = value;
			}
		}
		private int _nShipToID = DG.DB.Utils.Basic.IDNull;
		public int ShipToID
		{
			get{ return _nShipToID; }
			set
			{
				_nShipToID = value;
			}
		}
		private string _strShipToAttn = string.Empty;
		public string ShipToAttn
		{
			get{ return _strShipToAttn; }
			set
			{
				_strShipToAttn = value;
			}
		}
		private string _strShipToName = string.Empty;
		public string ShipToName
		{
			get{ return _strShipToName; }
			set
			{
				_strShipToName = value;
			}
		}
		private string _strShipToAddress = string.Empty;
		public string ShipToAddress
		{
			get{ return _strShipToAddress; }
			set
			{
				_strShipToAddress = value;
			}
		}
		private string _strShipToCity = string.Empty;
		public string ShipToCity
		{
			get{ return _strShipToCity; }
			set
			{
				_strShipToCity = value;
			}
		}
		private string _strShipToState = string.Empty;
		public string ShipToState
		{
			get{ return _strShipToState; }
			set
			{
				_strShipToState = value;
			}
		}
		private string _strShipToZip = string.Empty;
		public string ShipToZip
		{
			get{ return _strShipToZip; }
			set
			{
				_strShipToZip = value;
			}
		}
		private string _strShipToCountry = string.Empty;
		public string ShipToCountry
		{
			get{ return _strShipToCountry; }
			set
			{
				_strShipToCountry = value;
			}
		}
		/// <summary>
		/// CreateFromRTVPO sets this to 3. Otherwise it is stored and loaded as given.
		/// </summary>
		public int TransferTypeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int NoteID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int NoteFlag { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Set by CreateFromRTVPO. When any saved line carries a PODetailBinID, Save passes this
		/// value to IC_PostPOTransactionLinks.
		/// </summary>
		public int POID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Load writes the source and destination warehouses straight into their backing fields
		/// through NZFieldValueID. Save writes them with addZNInt.
		/// </summary>
		private int _iSrcWarehouseID = DG.DB.Utils.Basic.IDNull;
		public int SrcWarehouseID
		{
			get{ return _iSrcWarehouseID; }
			set
			{
				_iSrcWarehouseID = value;
			}
		}
		private int  _iDestWarehouseID = DG.DB.Utils.Basic.IDNull;
		public int DestWarehouseID
		{
			get{ return _iDestWarehouseID; }
			set
			{
				_iDestWarehouseID = value;
			}
		}

		/// <summary>
		/// Factory for a new, empty detail line. It does not add the line to Details; Load and the
		/// Create methods fill it first and then add it themselves.
		/// </summary>
		public CoICTransferDetail CreateTransferDetail()
		{
			return new CoICTransferDetail();
		}

		//collections
		public CoICTransferDetails Details { get; set; } = new CoICTransferDetails();

		#endregion

		#region read only fields
		/// <summary>
		/// A fixed value. It is written into each saved header and passed to equipment history
		/// saving and to the delayed final posting after commit.
		/// </summary>
		public int TransactionTypeID
		{
			get{ return 49; }
		}

		/// <summary>
		/// Set only by Load when the header row is found and by Save after a successful commit.
		/// Void treats IDNull here as "not loaded yet".
		/// </summary>
		private int _lTransferID = DG.DB.Utils.Basic.IDNull;
		public int TransferID
		{
			get{ return _lTransferID; }
		}

		/// <summary>
		/// Cached tracking list, built on first read of TrackingEquipments and dropped by
		/// ClearTrackingEquipments. Save writes equipment history only when this is non-null.
		/// </summary>
		CoSCTrackingEquipments _objTrEquipments = null;
		public CoSCTrackingEquipments TrackingEquipments
		{
			get
			{
				// If equipment tracking is turned off, LoadTrackingEquipments leaves the field
				// null. The getter then returns null, and every later read tries the build again.
				if (_objTrEquipments == null)
				{
					LoadTrackingEquipments();
				}
				return _objTrEquipments;
			}
		}
		#endregion

		#region methods

		/// <summary>
		/// Reads in three levels: the header, then each detail line joined to its item, warehouse
		/// and bin names, then per line the serial allocation status and the bin split. It returns
		/// 0 on every path, so callers cannot use the return value to tell that the ID was not
		/// found.
		/// </summary>
		public int Load(int lID)
		{
			CoICTransferDetail objTDetail = null;
			CoICDetailBin objBin = null;
			Results objRs = null;
			Results objSNRs = null;
			Results objBinRs = null;
			SQLString sqlQ = null;

			sqlQ = new SQLString();
			sqlQ.Reset();
			sqlQ.Append("SELECT * FROM ICTransfers");
			sqlQ.Append(" WHERE TransferID = [@TransferID] ");
			sqlQ.addInt("@TransferID", lID);
			// Header fields change only when a row comes back. For an unknown ID, the previous
			// values and _lTransferID stay as they were.
			if( Connection.ExecuteSQLStringWithRs(sqlQ, out objRs) )
			{
				_lTransferID = lID;
				TransferNumber = objRs.FieldValueString("TransferNumber");
				BranchID = objRs.FieldValueInt("BranchID");
				TransDate = objRs.FieldValueDateTime("Date");
				DatePeriod = objRs.FieldValueInt("DatePeriod");
				Period = objRs.FieldValueInt("Period");
				Description = objRs.FieldValueString("Description");

				ShipToTypeID = objRs.NZFieldValueInt("ShipToTypeID");
				ShipToID = objRs.NZFieldValueInt("ShipToID");
				ShipToName = objRs.FieldValueString("ShipToName");
				ShipToAddress = objRs.FieldValueString("ShipToAddress");
				ShipToCity = objRs.FieldValueString("ShipToCity");
				ShipToState = objRs.FieldValueString("ShipToState");
				ShipToZip = objRs.FieldValueString("ShipToZip");
				ShipToCountry = objRs.FieldValueString("ShipToCountry");
				TransferTypeID = objRs.FieldValueInt("TransferTypeID");
				NoteID = objRs.NZFieldValueInt("NoteID");
				NoteFlag = objRs.FieldValueInt("NoteFlag");

				_iSrcWarehouseID = objRs.NZFieldValueID("SrcWarehouseID");
				_iDestWarehouseID = objRs.NZFieldValueID("DestWarehouseID");
			}
			Connection.CloseResults(objRs);

			// Clearing first keeps a repeated Load from appending a second copy of the lines.
			Details.Clear();
			sqlQ.Reset();
			// The INNER JOINs drop any detail whose item, warehouse or bin row is missing, so only
			// fully matched lines are loaded.
			sqlQ.Append("SELECT td.*," +
						"    i.Item," +
						"    i.description [ItemDesc]," +
						"    w.Warehouse [Warehouse]," +
						"    w.description [WarehouseDesc]," +
						"    b.Bin [Bin]," +
						"    b.description [BinDesc]  " +
						"FROM ICTransferDetails td " +
						" INNER JOIN ICItems i ON i.ItemID = td.ItemID " +
						" INNER JOIN ICWarehouses w ON w.WarehouseID = td.WarehouseID " +
						" INNER JOIN ICBins b ON b.BinID = td.BinID ");
			sqlQ.Append(" WHERE TransferID = [@TransferID] ");
			sqlQ.addInt("@TransferID", lID);
			if( Connection.ExecuteSQLStringWithRs(sqlQ, out objRs) )
			{
				while( objRs.HasMoreRecords() )
				{
					objTDetail = CreateTransferDetail();
					// Each line carries the header's transfer number as loaded above.
					objTDetail.TransferNumber = TransferNumber;
					objTDetail.RequestID = objRs.NZFieldValueInt("RequestID");
					objTDetail.RequestDetailID = objRs.NZFieldValueInt("RequestDetailID");
					objTDetail.TOID = objRs.NZFieldValueInt("TOID");
					objTDetail.TODetailID = objRs.NZFieldValueInt("TODetailID");
					objTDetail.ItemID = objRs.FieldValueInt("ItemID");
					objTDetail.Item = objRs.FieldValueString("Item");
					objTDetail.ItemDesc = objRs.FieldValueString("ItemDesc");
					objTDetail.SerialNumber = objRs.FieldValueString("SerialNumber");
					objTDetail.UM = objRs.FieldValueString("UM");
					objTDetail.Quantity = objRs.FieldValueDouble("Quantity");
					objTDetail.WarehouseID = objRs.FieldValueInt("WarehouseID");
					objTDetail.Warehouse = objRs.FieldValueString("Warehouse");
					objTDetail.WarehouseDesc = objRs.FieldValueString("WarehouseDesc");
					objTDetail.BinID = objRs.FieldValueInt("BinID");
					objTDetail.Bin = objRs.FieldValueString("Bin");
					objTDetail.BinDesc = objRs.FieldValueString("BinDesc");
					objTDetail.StockTypeID = objRs.FieldValueInt("StockTypeID");
					objTDetail.SourceStockTypeID = objRs.FieldValueInt("SourceStockTypeID");
					objTDetail.Ordered = objRs.FieldValueDouble("Ordered");
					objTDetail.Requested = objRs.FieldValueDouble("Requested");
					objTDetail.Canceled = objRs.FieldValueDouble("Canceled");
					objTDetail.AssetID = objRs.NZFieldValueInt("AssetID");
					objTDetail.InventoryGLID = objRs.FieldValueInt("InventoryGLID");
					objTDetail.InventoryDeptID = objRs.NZFieldValueInt("InventoryDeptID");
					objTDetail.AdjGLID = objRs.NZFieldValueInt("AdjGLID");
					objTDetail.AdjDeptID = objRs.NZFieldValueInt("AdjDeptID");
					objTDetail.AssetGLID = objRs.NZFieldValueInt("AssetGLID");
					objTDetail.AccumDeprGLID = objRs.NZFieldValueInt("AccumDeprGLID");
					objTDetail.BranchID = objRs.FieldValueInt("BranchID");
					objTDetail.DivisionID = objRs.FieldValueInt("DivisionID");
					objTDetail.SOID = objRs.NZFieldValueInt("SOID");
					objTDetail.CallID = objRs.NZFieldValueInt("CallID");
					objTDetail.SODetailBinID = objRs.NZFieldValueInt("SODetailBinID");
					objTDetail.CallMaterialBinID = objRs.NZFieldValueInt("CallMaterialBinID");
					objTDetail.LinkedTransactionNumber = objRs.FieldValueString("LinkedTransactionNumber");
					objTDetail.LinkedTransactionNewBinID = objRs.NZFieldValueInt("LinkedTransactionNewBinID");
					objTDetail.LinkedTransactionTransferredTo = objRs.FieldValueBool("LinkedTransactionTransferredTo");

					// sqlQ is reused for the nested queries. Each one starts with Reset, so no
					// text or parameter carries over from the outer query, which has already run.
					sqlQ.Reset();
					sqlQ.Append(
								"SELECT SubStatus \r\n" +
								"\t\t\t\t\t\t\t\tFrom ICSerialNumbers \r\n" +
								"\t\t\t\t\t\t\t\tWHERE ItemID = [@ItemID] AND SerialNumber = [@SerialNumber]");
					sqlQ.addInt("@ItemID", objTDetail.ItemID);
					sqlQ.addString("@SerialNumber", objTDetail.SerialNumber);
					// GetNestedResults is used because the outer result set is still open and
					// being walked. The nested set is closed before the outer cursor moves on.
					if( Connection.GetNestedResults(sqlQ.getSQLString(), out objSNRs) )
					{
						while( objSNRs.HasMoreRecords() )
						{
							// A line counts as allocated when the trimmed SubStatus is "A". With
							// several matching rows, the last row read decides. With none,
							// IsAllocated keeps its default.
							objTDetail.IsAllocated = objSNRs.NZFieldValueString("SubStatus").Trim().Equals("A");
							objSNRs.MoveNext();
						}
					}
					Connection.CloseResults(objSNRs);

					// Bins are matched on TransferID and the current outer row's DetailID. Save
					// numbers DetailID from 1 in list order, as 1, 2, 3 for three lines.
					objTDetail.Bins.Clear();
					sqlQ.Reset();
					sqlQ.Append("SELECT tdb.*," +
						"    w.Warehouse [Warehouse]," +
						"    w.description [WarehouseDesc]," +
						"    b.Bin [Bin]," +
						"    b.description [BinDesc]  " +
						"FROM ICTransferDetailBins tdb" +
						"    INNER JOIN ICWarehouses w ON w.WarehouseID = tdb.WarehouseID" +
						"    INNER JOIN ICBins b ON b.BinID = tdb.BinID ");
					sqlQ.Append(" WHERE TransferID = [@TransferID] AND DetailID = [@DetailID]");
					sqlQ.addInt("@TransferID", lID);
					sqlQ.addInt("@DetailID", objRs.FieldValueInt("DetailID"));
					if( Connection.GetNestedResults(sqlQ.getSQLString(), out objBinRs) )
					{
						while( objBinRs.HasMoreRecords() )
						{
							objBin = new CoICDetailBin();
							objBin.WarehouseID = objBinRs.FieldValueInt("WarehouseID");
							objBin.Warehouse = objBinRs.FieldValueString("Warehouse");
							objBin.WarehouseDesc = objBinRs.FieldValueString("WarehouseDesc");
							objBin.BinID = objBinRs.FieldValueInt("BinID");
							objBin.Bin = objBinRs.FieldValueString("Bin");
							objBin.BinDesc = objBinRs.FieldValueString("BinDesc");
							objBin.Quantity = objBinRs.FieldValueDouble("Quantity");
							objBin.BranchID = objBinRs.FieldValueInt("BranchID");
							objBin.DivisionID = objBinRs.FieldValueInt("DivisionID");
							objTDetail.Bins.Add(objBin);
							objBin = null;
							objBinRs.MoveNext();
						}
					}
					Connection.CloseResults(objBinRs);

					Details.Add(objTDetail);
					objTDetail = null;
					// The outer cursor advances only after both nested result sets for this line
					// are closed.
					objRs.MoveNext();
				}
			}
			Connection.CloseResults(objRs);

			return 0;
		}

		public int Save()
		{
			// Saves as a normal transfer. bVoid only changes the direction of the intercompany
			// account lookup.
			return Save(false);
		}

		/// <summary>
		/// Returns the new TransferID. All checks run before BeginTrans, so a failing check throws
		/// with nothing written. Line numbers in the messages are zero-based: the first line is
		/// reported as '0'.
		/// </summary>
		public int Save(bool bVoid)
		{
			int lTransferID = 0;
			SQLStatement sqlS = null;
			bool bTrn = false;
			Command objC = null;
			decimal dBinQty = 0;
			bool bPO = false;

			try
			{
				// The rights check comes before any validation or database write.
				Core.CheckRights("ICTransfers", Core.CO_RIGHTS_ENUM.CO_RIGHTS_ADD);

				for (int i = 0; i < Details.Count; i++)
				{
					// The bin recorded on the line must belong to the line's warehouse, according
					// to ICBins.
					if (Connection.GetSingleDBValueNZInt("WarehouseID", "ICBins", ("BinID = " + Details[i].BinID.ToString())) != Details[i].WarehouseID)
					{
						throw new InformationalException("The destination bin does not match the destination warehouse.\r\n\r\n - Line Item: '" + i.ToString() + "' - Item number: '" + Details[i].Item + "'");
					}

					// The running total is reset for each line so that bin sums from different
					// lines never mix.
					dBinQty = 0;
					for (int j = 0; j < Details[i].Bins.Count; j++)
					{
						dBinQty += (decimal)Details[i].Bins[j].Quantity;

						// When a bin lies in a different balance sheet group from its line, a pair
						// of intercompany GL accounts is fetched. The line gets the "from" account
						// and the bin gets the "to" account. If several bins differ, the line ends
						// up with the account found for the last one.
						if (Details[i].BalanceSheetGroupID != Details[i].Bins[j].BalanceSheetGroupID)
						{
							int lFromICGLID = Basic.IDNull;
							int lToICGLID = Basic.IDNull;
							// For second leg of the transfer (and flipping for reversal)
							bool bAdd = Details[i].Quantity > 0 && !bVoid || Details[i].Quantity < 0 && bVoid;
							CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(!bAdd, Details[i].BalanceSheetGroupID, Details[i].Bins[j].BalanceSheetGroupID, ref lFromICGLID, ref lToICGLID);
							Details[i].IntercompanyGLID = lFromICGLID;
							Details[i].Bins[j].IntercompanyGLID = lToICGLID;
						}
					}
					// Bin quantities must add up exactly to the line quantity. For example, bins
					// of 3 and 2 pass a line of 5. The sum is kept in decimal, so fractional
					// splits such as tenths add up exactly.
					if (dBinQty != (decimal)Details[i].Quantity)
					{
						throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n - Line Item: '" + i.ToString() + "' - Item number: '" + Details[i].Item + "'");
					}
					// A line tied to an asset needs both the asset and accumulated depreciation GL
					// accounts set.
					if (Details[i].AssetID != Basic.IDNull)
					{
						if (Details[i].AssetGLID == Basic.IDNull || Details[i].AccumDeprGLID == Basic.IDNull)
						{
							throw new InformationalException("GL accounts not setup correctly for asset transfer.\r\n\r\n - Line Item: '" + i.ToString() + "' - Item number: '" + Details[i].Item + "'");
						}
					}
					for (int j = 0; j < Details.Count; j++)
					{
						if (j != i)
						{
							if (Details[j].AssetID == Details[i].AssetID && Details[i].AssetID != Basic.IDNull)
							{
								throw new InformationalException("Two items are assigned to the same asset.\r\n\r\n - Line Item: '" + i.ToString() + "' - Item number: '" + Details[i].Item + "'");
							}
						}
					}
					// GL info is filled only for lines that have no inventory account yet, so
					// accounts already set by the caller are kept.
					if (Details[i].InventoryGLID == Basic.IDNull)
					{
						Details[i].SetGLInfo();
					}
				}

				// The finally block rolls back whenever bTrn is still true on exit. CommitTrans
				// takes the flag by reference, and the success path relies on it coming back
				// cleared.
				Connection.BeginTrans("CoICTransfer.Save", ref bTrn);

				#region do the regcounter check
				// Draws counter values until one is not already used by an ICTransfers row. A
				// false result from GetResults means no row matched, so that number is free. Each
				// attempt's results are closed.
				if (Consts.IsNextRegCounterKey(TransferNumber))
				{
					Results objRs = null;
					bool bTryNext = true;
					while (bTryNext)
					{
						TransferNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.CO_REG_SUBKEY_ENUM_IC, "T");
						if (!Connection.GetResults("SELECT 1 FROM ICTransfers WHERE TransferNumber = " + Basic.SQLQuotedString(TransferNumber), out objRs))
						{
							bTryNext = false;
						}
						Connection.CloseResults(objRs);
					}
				}
				#endregion

				// Get counter ID
				lTransferID = Core.GetCounter("ICTransfers", "TransferID");

				// Insert the ICTransfers record
				sqlS = new SQLStatement();
				sqlS.Reset("ICTransfers");
				// The new ID from GetCounter keys the header, every line and every bin row written
				// below.
				sqlS.addInt("TransferID", lTransferID);
				sqlS.addString("TransferNumber", TransferNumber);
				sqlS.addInt("TransactionTypeID", TransactionTypeID);
				sqlS.addInt("BranchID", BranchID);
				sqlS.addDate("Date", TransDate);
				sqlS.addInt("DatePeriod", DatePeriod);
				sqlS.addInt("Period", Period);
				sqlS.addString("Description", Description);
				sqlS.addZNInt("PicketID", PicketID);
				sqlS.addZNInt("ShipToTypeID", ShipToTypeID);
				sqlS.addZNInt("ShipToID", ShipToID);
				sqlS.addString("ShipToName", ShipToName);
				sqlS.addString("ShipToAttn", ShipToAttn);
				sqlS.addString("ShipToAddress", ShipToAddress);
				sqlS.addString("ShipToCity", ShipToCity);
				sqlS.addString("ShipToState", ShipToState);
				sqlS.addString("ShipToZip", ShipToZip);
				sqlS.addString("ShipToCountry", ShipToCountry);
				sqlS.addInt("TransferTypeID", TransferTypeID);
				sqlS.addZNInt("NoteID", NoteID);
				sqlS.addInt("NoteFlag", NoteFlag);
				sqlS.addZNInt("POID", POID);
				sqlS.addZNInt("SrcWarehouseID", _iSrcWarehouseID);
				sqlS.addZNInt("DestWarehouseID", _iDestWarehouseID);
				// Creator and updator are both set to the current application user.
				sqlS.addString("CreatorID", Environment.Common.AppUserName);
				sqlS.addString("UpdatorID", Environment.Common.AppUserName);
				Connection.ExecuteStatement(sqlS, SQLStatement.StatementType.INSERT);

				// Insert the ICTransferDetails records
				for (int lT1 = 0; lT1 < Details.Count; lT1++)
				{
					sqlS.Reset("ICTransferDetails");
					sqlS.addInt("TransferID", lTransferID);
					// DetailID is the list position plus one. Load uses it to find a line's bins,
					// and the bin rows below reuse the same value.
					sqlS.addInt("DetailID", lT1 + 1);
					sqlS.addZNInt("RequestID", Details[lT1].RequestID);
					sqlS.addZNInt("RequestDetailID", Details[lT1].RequestDetailID);
					sqlS.addZNInt("TOID", Details[lT1].TOID);
					sqlS.addZNInt("TODetailID", Details[lT1].TODetailID);
					sqlS.addZNInt("ItemID", Details[lT1].ItemID);
					sqlS.addString("SerialNumber", Details[lT1].SerialNumber);
					sqlS.addString("UM", Details[lT1].UM);
					// Quantities are stored as doubles, even though the bin sum check above
					// compares them in decimal.
					sqlS.addDouble("Quantity", Details[lT1].Quantity);
					sqlS.addInt("WarehouseID", Details[lT1].WarehouseID);
					sqlS.addInt("BinID", Details[lT1].BinID);
					sqlS.addInt("StockTypeID", Details[lT1].StockTypeID);
					sqlS.addInt("SourceStockTypeID", Details[lT1].SourceStockTypeID);
					sqlS.addZNInt("AssetID", Details[lT1].AssetID);
					sqlS.addInt("InventoryGLID", Details[lT1].InventoryGLID);
					sqlS.addZNInt("InventoryDeptID", Details[lT1].InventoryDeptID);
					sqlS.addInt("AdjGLID", Details[lT1].AdjGLID);
					sqlS.addZNInt("AdjDeptID", Details[lT1].AdjDeptID);
					sqlS.addZNInt("AssetGLID", Details[lT1].AssetGLID);
					sqlS.addZNInt("AccumDeprGLID", Details[lT1].AccumDeprGLID);
					sqlS.addInt("BranchID", Details[lT1].BranchID);
					sqlS.addInt("DivisionID", Details[lT1].DivisionID);
					sqlS.addInt("BalanceSheetGroupID", Details[lT1].BalanceSheetGroupID);
					sqlS.addZNInt("IntercompanyGLID", Details[lT1].IntercompanyGLID);
					sqlS.addDouble("Ordered", Details[lT1].Ordered);
					sqlS.addDouble("Requested", Details[lT1].Requested);
					sqlS.addDouble("Canceled", Details[lT1].Canceled);
					sqlS.addZNInt("PODetailBinID", Details[lT1].PODetailBinID);
					sqlS.addZNInt("CallID", Details[lT1].CallID);
					sqlS.addZNInt("CallMaterialBinID", Details[lT1].CallMaterialBinID);
					sqlS.addZNInt("SOID", Details[lT1].SOID);
					sqlS.addZNInt("SODetailBinID", Details[lT1].SODetailBinID);
					sqlS.addString("LinkedTransactionNumber", Details[lT1].LinkedTransactionNumber);
					sqlS.addZNInt("LinkedTransactionNewBinID", Details[lT1].LinkedTransactionNewBinID);
					sqlS.addBool("LinkedTransactionTransferredTo", Details[lT1].LinkedTransactionTransferredTo);
					sqlS.addString("CreatorID", Environment.Common.AppUserName);
					sqlS.addString("UpdatorID", Environment.Common.AppUserName);

					// bPO is set once any line came from a purchase order bin. The PO link
					// procedure then runs a single time after all lines are inserted.
					if (Details[lT1].PODetailBinID != Basic.IDNull)
					{
						//one of them is a PO, so update POTransactionLinks
						bPO = true;
					}

					Connection.ExecuteStatement(sqlS, SQLStatement.StatementType.INSERT);

					// For an asset line, the GLAssets row is updated. Warehouse type 7 moves the
					// asset to the line's warehouse, bin, serial number, branch, division and
					// balance sheet group. Any other type writes 0 to WarehouseID and BinID
					// through addZNInt.
					if (Details[lT1].AssetID != Basic.IDNull)
					{
						sqlS.Reset("GLAssets");
						if( Basic.IDNull == Details[lT1].WarehouseTypeID )
						{
							// Debug.Assert only fires in debug builds. The exception is thrown in
							// every build, and because it is inside the transaction, the finally
							// block rolls back.
							Debug.Assert(false, "WarehouseTypeID must be set when doing asset transfers");
							throw new AssertionFailedException("WarehouseTypeID must be set when doing asset transfers");
						}
						if (7 == Details[lT1].WarehouseTypeID)
						{
							sqlS.addInt("WarehouseID", Details[lT1].WarehouseID);
							sqlS.addInt("BinID", Details[lT1].BinID);
							sqlS.addZNInt("SerialNumberID", Details[lT1].SerialNumberID);
							sqlS.addInt("BranchID", Details[lT1].BranchID);
							sqlS.addInt("DivisionID", Details[lT1].DivisionID);
							sqlS.addInt("BalanceSheetGroupID", Details[lT1].BalanceSheetGroupID);
						}
						else
						{
							sqlS.addZNInt("WarehouseID", 0);
							sqlS.addZNInt("BinID", 0);
						}							
						sqlS.Where.Append("AssetID = [@AssetID]");
						sqlS.Where.addInt("@AssetID", Details[lT1].AssetID);
						Connection.ExecuteStatement(sqlS, SQLStatement.StatementType.UPDATE); 
					
						// The serial number row gets the asset ID only for warehouse type 7 lines
						// that carry a SerialNumberID.
						if (7 == Details[lT1].WarehouseTypeID && Details[lT1].SerialNumberID != Basic.IDNull)
						{
							sqlS.Reset("ICSerialNumbers");
							sqlS.addZNInt("AssetID", Details[lT1].AssetID);
							sqlS.Where.Append("LookupID  = [@SerialNumberID]");
							sqlS.Where.addInt("@SerialNumberID", Details[lT1].SerialNumberID );
							Connection.ExecuteStatement(sqlS, SQLStatement.StatementType.UPDATE);
						}
					}

					// Insert the detail bins
					for (int lT2 = 0; lT2 < Details[lT1].Bins.Count; lT2++)
					{
						// Each bin row repeats the line's DetailID, which ties it back to its
						// line.
						sqlS.Reset("ICTransferDetailBins");
						sqlS.addInt("TransferID", lTransferID);
						sqlS.addInt("DetailID", lT1 + 1);
						sqlS.addInt("WarehouseID", Details[lT1].Bins[lT2].WarehouseID);
						sqlS.addInt("BinID", Details[lT1].Bins[lT2].BinID);
						sqlS.addDouble("Quantity", Details[lT1].Bins[lT2].Quantity);
						sqlS.addInt("BranchID", Details[lT1].Bins[lT2].BranchID);
						sqlS.addInt("DivisionID", Details[lT1].Bins[lT2].DivisionID);
						sqlS.addInt("BalanceSheetGroupID", Details[lT1].Bins[lT2].BalanceSheetGroupID);
						sqlS.addZNInt("IntercompanyGLID", Details[lT1].Bins[lT2].IntercompanyGLID);
						sqlS.addString("CreatorID", Environment.Common.AppUserName);
						sqlS.addString("UpdatorID", Environment.Common.AppUserName);
						Connection.ExecuteStatement(sqlS, SQLStatement.StatementType.INSERT);
					}
				}

				// Create the command object
				objC = new Command();
				// The posting procedure runs after all rows are inserted and inside the same
				// transaction, so it sees this transfer's lines. The second SetProcedure argument
				// matches the number of parameters added (1 here, 2 and 6 in the calls below).
				objC.SetProcedure("IC_PostTransfer", 1);
				objC.AddInt("@vi_TransferID", lTransferID);
				Connection.ExecuteCommand(objC);
				objC = null;

				// Equipment history is written only if TrackingEquipments was read before Save and
				// found tracked equipment. Save does not build the list on its own.
				if (_objTrEquipments != null)
				{
					if (_objTrEquipments.Count > 0)
					{
						CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, this.TransDate, this.TransferNumber, Period, this.TransactionTypeID, "", lTransferID);
					}
				}

				if (bPO)
				{
					// don't allow cancelling of this qty once it had been transferred
					Command objCmd1 = new Command();
					objCmd1.SetProcedure("IC_PostPOTransactionLinks", 2);
					objCmd1.AddInt("@vi_TransferID", lTransferID);
					objCmd1.AddInt("@vi_POID", POID);
					Connection.ExecuteCommand(objCmd1);
					objCmd1 = null;
				}

				// The commit comes before the delayed final posting, so that posting runs outside
				// this transaction.
				Connection.CommitTrans("CoICTransfer.Save", ref bTrn);

				/* execute delayed final posting */
				CoDBUtilities.ExecuteDelayedTransactionFinalPost(TransactionTypeID);

				// The object takes the new ID only after the commit has succeeded.
				_lTransferID = lTransferID;
				return lTransferID;
			}
			finally
			{
				if (bTrn)
				{
					Connection.RollbackTrans("CoICTransfer.Save", bTrn);
				}
			}
		}
		/// <summary>
		/// Passes the caller's SQL text (up to 4000 characters), date, periods, description (255)
		/// and user name (8) to IC_PostTransferBulk inside a transaction. It returns true on
		/// success; failures surface as exceptions after the rollback.
		/// </summary>
		public bool PostTransferBulk(string strSQL, DateTime dDate, int lperiod, int lDatePeriod, string strDescription)
		{
			string strTransNumber = string.Empty;
			bool bTrn = false;

			try
			{
				Core.CheckRights("ICTransferBulk", Core.CO_RIGHTS_ENUM.CO_RIGHTS_ADD);

				Connection.BeginTrans("PostTransferBulk", ref bTrn);

				Command objC = new Command();
				objC.SetProcedure("IC_PostTransferBulk", 6);
				objC.AddString("@vs_SQL", strSQL, 4000);
				objC.AddDate("@vd_Date", dDate );
				objC.AddInt("@vi_Period", lperiod);
				objC.AddInt("@vi_DatePeriod", lDatePeriod);
				objC.AddString("@vs_Description", strDescription, 255);
				objC.AddString("@vs_UserID", Environment.Common.AppUserName, 8);
				Connection.ExecuteCommand(objC);
				objC = null;

				Connection.CommitTrans("PostTransferBulk", ref bTrn);

				return true;
			}
			finally
			{
				if (bTrn)
				{
					Connection.RollbackTrans("PostTransferBulk", bTrn);
				}
			}
		}

		/// <summary>
		/// Creates a reversing transfer and returns its ID. If this object is already loaded, it is
		/// neither reloaded nor passed through SetForVoid, so the Details are saved as they stand
		/// and lID is used as given.
		/// </summary>
		public int Void(int lID)
		{
			bool bTrn = false;
			try
			{
				SQLStatement sqlS = null;
				int lVoidID = Basic.IDNull;

				Core.CheckRights("ICTransfers", Core.CO_RIGHTS_ENUM.CO_RIGHTS_VOID);

				Connection.BeginTrans("CoICTransfer.Void", ref bTrn);

				// The load and sign flip happen inside Void's transaction, and Save(true) below
				// runs within it too.
				if (_lTransferID == Basic.IDNull)
				{
					// Load the record so we can void it
					Load(lID);

					// Switch the signs for the void
					SetForVoid();

					// lID takes the ID that Load actually recorded.
					lID = _lTransferID;
				}

				// Set Voiding fields
				TransferNumber = "(Next)";
				// The prefix adds 7 characters and the result is cut at 255. A 252-character
				// description becomes 259 characters and is trimmed back to 255.
				Description = ("[Void] " + Description).Substring(0, Math.Min(("[Void] " + Description).Length, 255));

				// Save the void record
				lVoidID = Save(true); // combined for void = true

				// Update the voiding field
				sqlS = new SQLStatement();
				// The original row's VoidID points at the new reversing transfer. After Save,
				// _lTransferID holds the new ID, while lID still holds the original.
				sqlS.Reset("ICTransfers");
				sqlS.addInt("VoidID", lVoidID);
				sqlS.Where.Append("TransferID = [@TransferID]");
				sqlS.Where.addInt("@TransferID", lID);
				Connection.ExecuteStatement(sqlS, SQLStatement.StatementType.UPDATE);
				sqlS = null;

				Connection.CommitTrans("CoICTransfer.Void", ref bTrn);

				return lVoidID;
			}
			finally
			{
				if ( bTrn )
				{
					Connection.RollbackTrans("CoICTransfer.Void", bTrn );
				}
			}
		}

		/// <summary>
		/// Negates the line quantity, ordered, requested and canceled amounts, plus every bin
		/// quantity. Transferred is left untouched. Calling it twice restores the original signs.
		/// </summary>
		public void ReverseQuantity()
		{
			for (int i = 0; i < Details.Count; i++)
			{
				Details[i].Quantity = -Details[i].Quantity;
				Details[i].Ordered = -Details[i].Ordered;
				Details[i].Requested = -Details[i].Requested;
				Details[i].Canceled = -Details[i].Canceled;
				for (int j = 0; j < Details[i].Bins.Count; j++)
				{
					Details[i].Bins[j].Quantity = -Details[i].Bins[j].Quantity;
				}
			}
		}

		/// <summary>
		/// Prepares loaded lines for a reversing save. Load does not fill BalanceSheetGroupID, so
		/// the groups for each line and bin are looked up again from branch and division. Save's
		/// intercompany check compares those groups.
		/// </summary>
		public void SetForVoid()
		{
			ReverseQuantity();
			// Overload to re-fill transfer number
			for (int i = 0; i < Details.Count; i++)
			{
				Details[i].TransferNumber = "";
				// GL info is refilled for every line, including ones that already had an inventory
				// account.
				Details[i].SetGLInfo();
				Details[i].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Details[i].BranchID, Details[i].DivisionID, "ICTransferDetails");
				for (int j = 0; j < Details[i].Bins.Count; j++)
				{
					Details[i].Bins[j].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Details[i].Bins[j].BranchID, Details[i].Bins[j].DivisionID, "ICTransferDetailBins");
				}
			}
		}

		/// <summary>
		/// Drops the cached list so that the next read of TrackingEquipments rebuilds it from the
		/// current Details.
		/// </summary>
		public void ClearTrackingEquipments()
		{
			_objTrEquipments = null;
		}
		/// <summary>
		/// Only lines with a serial number whose equipment exists and is marked Track are added.
		/// TrackingTransDetailID is the zero-based list index, while Save numbers lines from 1.
		/// </summary>
		private void LoadTrackingEquipments()
		{
			CoSCTrackingEquipment objTrackingEquipment = null;
			CoSCEquipment objEquipment = null;
			if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled)
			{
				_objTrEquipments = new CoSCTrackingEquipments();
				for (int i = 0; i < Details.Count; i++)
				{
					if (Details[i].SerialNumber.Length > 0)
					{
						objEquipment = Details[i].get_Equipment();
						if (objEquipment != null)
						{
							if (objEquipment.Track)
							{
								objTrackingEquipment = _objTrEquipments.Create();
								objTrackingEquipment.Equipment = objEquipment;
								objTrackingEquipment.TrackingTransDetailID = i;
								objTrackingEquipment.Quantity = Details[i].Quantity;
								objTrackingEquipment.TransBranchID = Details[i].BranchID;
								objTrackingEquipment.Equipment.AssetID = Details[i].AssetID;
								// The asset's equipment ID is flagged for update only when the
								// line is tied to an asset.
								objTrackingEquipment.Equipment.UpdateEquipmentIDOnAsset = !(Details[i].AssetID == Basic.IDNull);
								objTrackingEquipment.IsAllocated = Details[i].IsAllocated;
								_objTrEquipments.Add(objTrackingEquipment);
								objTrackingEquipment = null;
							}
						}
						objEquipment = null;
					}
				}
			}
		}
		/// <summary>
		/// Create the master record from the specified transfer order, populate detail records based on what is remaining to be transfered
		/// </summary>
		/// <param name="iTOID"></param>
		/// <returns></returns>
		public CoICTransferOrder CreateFromTransferOrder(int iTOID)
		{
			CoICDetailBin objBin = null;
			CoICTransferDetail objDetail = null;
			Results objRs = null;
			int iMaxQty = 0;
			string sLookupTable = string.Empty;
			string sTransactionType = string.Empty;
			string sFieldToCompare = string.Empty;
			string sVendNoToCompare = string.Empty;
			// The transfer order is loaded first. Its ship-to type, branch and description become
			// this transfer's header values, and the loaded order is returned to the caller.
			CoICTransferOrder objTO = CoConnection.Instance.IC.CreateTransferOrder();
			objTO.Load(iTOID);

			ShipToTypeID = objTO.ShipToTypeID;
			BranchID = objTO.BranchID;
			Description = objTO.Description;

			Details.Clear();
			// Only order lines with quantity left over after transferred and canceled amounts are
			// read, in DetailID order. The bin uses a LEFT JOIN, so bin columns may be null, which
			// is why they are read with the NZ readers.
			string sSQL = "SELECT i.Item, ItemDesc = i.Description, i.Serialized, tod.*, BinQuantity = tod.Quantity, SerialNumber = '', ";
			sSQL += "Warehouse, WarehouseDesc = w.Description, DBranchID = w.BranchID, Bin, BinDesc = b.Description, tod.SourceWarehouseID, StockTypeID = b.StockTypeID ";
			sSQL += "FROM ICTransferOrderDetails tod ";
			sSQL += " INNER JOIN ICItems i ON i.ItemID = tod.ItemID ";
			sSQL += " INNER JOIN ICWarehouses w ON w.WarehouseID = tod.WarehouseID ";
			sSQL += " LEFT JOIN ICBins b ON b.BinID = tod.BinID ";
			sSQL += "WHERE tod.TOID = " + iTOID.ToString();
			sSQL += "  AND tod.Quantity > (tod.Transfered + tod.Canceled) ORDER BY tod.DetailID ASC ";			
			if (Connection.GetResults(sSQL, out objRs))
			{
				do
				{
					// A serialized item becomes one line per remaining unit, each with quantity 1.
					// For example, ordered 5 with 2 transferred and 0 canceled gives 3 lines.
					// Convert.ToInt32 rounds to even, so a remainder of 2.5 gives 2 lines.
					if (objRs.FieldValueBool("Serialized"))
					{
						// Break up any serialized items into seperate lines
						iMaxQty = System.Convert.ToInt32(objRs.FieldValueDouble("Quantity") - objRs.FieldValueDouble("Transfered") - objRs.FieldValueDouble("Canceled"));
						while (iMaxQty > 0)
						{
							objDetail = CreateTransferDetail();
							objDetail.TOID = objRs.FieldValueInt("TOID");
							objDetail.TODetailID = objRs.FieldValueInt("DetailID");
							objDetail.ItemID = objRs.FieldValueInt("ItemID");
							objDetail.Item = objRs.FieldValueString("Item");
							objDetail.ItemDesc = objRs.FieldValueString("ItemDesc");
							objDetail.StockTypeID = objRs.NZFieldValueInt("StockTypeID");
							// A missing bin stock type falls back to 1. The source stock type is
							// always 1 here.
							if (objDetail.StockTypeID == Basic.IDNull)
							{
								objDetail.StockTypeID = 1;
							}
							objDetail.SourceStockTypeID = 1;
							objDetail.Serialized = objRs.FieldValueBool("Serialized");
							objDetail.SerialNumber = "?????????";
							objDetail.UM = objRs.FieldValueString("UM");
							objDetail.Quantity = 1;
							objDetail.WarehouseID = objRs.FieldValueInt("WarehouseID");
							objDetail.Warehouse = objRs.FieldValueString("Warehouse");
							objDetail.WarehouseDesc = objRs.FieldValueString("WarehouseDesc");
							objDetail.BinID = objRs.NZFieldValueInt("BinID");
							objDetail.Bin = objRs.NZFieldValueString("Bin");
							objDetail.BinDesc = objRs.NZFieldValueString("BinDesc");
							objDetail.BranchID = objRs.FieldValueInt("DBranchID");
							// Lines use the main division and the destination warehouse's branch,
							// and the balance sheet group is looked up from those two.
							objDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
							objDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objDetail.BranchID, objDetail.DivisionID, "ICTransfer");
							objDetail.Ordered = 1;
							objDetail.Transferred = 0;
							objDetail.Canceled = 0;
							objDetail.LinkedTransactionNumber = objRs.FieldValueString("LinkedTransactionNumber");
							objDetail.SOID = objRs.NZFieldValueID("SOID");
							objDetail.CallID = objRs.NZFieldValueID("CallID");
							objDetail.SODetailBinID = objRs.NZFieldValueID("SODetailBinID");
							objDetail.CallMaterialBinID = objRs.NZFieldValueID("CallMaterialBinID");
							// True only when the line moves a positive quantity and the order line
							// has a linked transaction number.
							objDetail.LinkedTransactionTransferredTo = (objDetail.Quantity > 0 && objDetail.LinkedTransactionNumber.Length > 0);
							// Find the default bin
							int lIgnoreBinID = 0;
							int lWhseID = objRs.NZFieldValueID("SourceWarehouseID");
							// The default source bin takes the whole line quantity. If none is
							// found, the line has no bins, and Save rejects it because its bin
							// sum, 0, does not match the quantity.
							objBin = CoConnection.Instance.IC.FindItemDefaultBin("ICTS", objDetail.ItemID, ref lWhseID, ref lIgnoreBinID, true);
							if (objBin != null)
							{
								objBin.Quantity = objDetail.Quantity;
								objBin.OrigDBAllocated = objBin.Quantity;
								objBin.OrigDBWarehouseID = lWhseID;
								objDetail.Bins.Add(objBin);
							}
							objBin = null;
							Details.Add(objDetail);
							iMaxQty--;
						}
					}
					else
					{
						// Normal (no-serial number) item
						objDetail = CreateTransferDetail();
						objDetail.TOID = objRs.FieldValueInt("TOID");
						objDetail.TODetailID = objRs.FieldValueInt("DetailID");
						objDetail.ItemID = objRs.FieldValueInt("ItemID");
						objDetail.Item = objRs.FieldValueString("Item");
						objDetail.ItemDesc = objRs.FieldValueString("ItemDesc");
						objDetail.StockTypeID = objRs.NZFieldValueInt("StockTypeID");
						if (objDetail.StockTypeID == Basic.IDNull)
						{
							objDetail.StockTypeID = 1;
						}
						objDetail.SourceStockTypeID = 1;
						objDetail.Serialized = false;
						objDetail.SerialNumber = "";
						objDetail.UM = objRs.FieldValueString("UM");
						// The remaining quantity goes on a single line. For example, 10 ordered, 4
						// transferred and 1 canceled gives 5. Ordered, Transferred and Canceled
						// keep the order line's stored values.
						objDetail.Quantity = objRs.FieldValueDouble("Quantity") - objRs.FieldValueDouble("Transfered") - objRs.FieldValueDouble("Canceled");
						objDetail.WarehouseID = objRs.FieldValueInt("WarehouseID");
						objDetail.Warehouse = objRs.FieldValueString("Warehouse");
						objDetail.WarehouseDesc = objRs.FieldValueString("WarehouseDesc");
						objDetail.BinID = objRs.NZFieldValueInt("BinID");
						objDetail.Bin = objRs.NZFieldValueString("Bin");
						objDetail.BinDesc = objRs.NZFieldValueString("BinDesc");
						objDetail.BranchID = objRs.FieldValueInt("DBranchID");
						objDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
						objDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objDetail.BranchID, objDetail.DivisionID, "ICTransfer");
						objDetail.Ordered = objRs.FieldValueDouble("Quantity");
						objDetail.Transferred = objRs.FieldValueDouble("Transfered");
						objDetail.Canceled = objRs.FieldValueDouble("Canceled");
						objDetail.LinkedTransactionNumber = objRs.FieldValueString("LinkedTransactionNumber");
						objDetail.SOID = objRs.NZFieldValueID("SOID");
						objDetail.CallID = objRs.NZFieldValueID("CallID");
						objDetail.SODetailBinID = objRs.NZFieldValueID("SODetailBinID");
						objDetail.CallMaterialBinID = objRs.NZFieldValueID("CallMaterialBinID");
						objDetail.LinkedTransactionTransferredTo = (objDetail.Quantity > 0 && objDetail.LinkedTransactionNumber.Length > 0);
						// Find the default bin
						int lIgnoreBinID = 0;
						int lWhseID = objRs.NZFieldValueID("SourceWarehouseID");
						// The same default bin lookup as for serialized lines, with the warehouse
						// passed by reference and recorded as OrigDBWarehouseID.
						objBin = CoConnection.Instance.IC.FindItemDefaultBin("ICTS", objDetail.ItemID, ref lWhseID, ref lIgnoreBinID, true);
						if (objBin != null)
						{
							objBin.Quantity = objDetail.Quantity;
							objBin.OrigDBAllocated = objBin.Quantity;
							objBin.OrigDBWarehouseID = lWhseID;
							objDetail.Bins.Add(objBin);
						}
						objBin = null;
						Details.Add(objDetail);
					}
					objRs.MoveNext();
				} while (objRs.HasMoreRecords());
			}
			Connection.CloseResults(objRs);

			return objTO;
		}

		/// <summary>
		/// Adds one line per bin of each stocked return-to-vendor PO line that has a nonzero amount
		/// to move. The header takes transfer type 3, the PO ID and the PO's branch. The method
		/// returns 0 on every path.
		/// </summary>
		public int CreateFromRTVPO(int lPOID, bool bReversing, int lSourceWarehouseID)
		{
			CoICTransferDetail objDetail = null;
			CoICDetailBin objBin = null;
			CoPOOrder objPO = null;
			CoIC objIC = null;
			double rOriginal = 0;
			double rCanceledOutstanding = 0;
			double rTransfered = 0;
			CoICDetailBin objPOBin = null;

			objPO = new CoPOOrder();
			objIC = new CoIC();

			objPO.Load(lPOID);

			this.TransferTypeID = 3;
			this.POID = lPOID;
			this.BranchID = objPO.BranchID;

			int detailCount = objPO.Details.Count;
			for (int i = 0; i < detailCount; ++i)
			{
				if (objPO.Details[i].IsRTVReturn && objPO.Details[i].Stocked)
				{
					int binCount = objPO.Details[i].Bins.Count;
					for (int j = 0; j < binCount; ++j)
					{
						objPOBin = objPO.Details[i].Bins[j];

						if (!bReversing)
						{
							// For an outgoing return, the amounts are negative. For example, bin
							// quantity 10, transferred 3, canceled 2 and factor 1 give Quantity
							// -5, Transferred -3 and Ordered -8. Transferred is not multiplied by
							// the factor.
							rOriginal = -(objPOBin.Quantity - objPOBin.TransferedQty - objPOBin.CanceledQty) * objPOBin.ConvFactor;
							rTransfered = -objPOBin.TransferedQty;
							rCanceledOutstanding = -(objPOBin.Quantity - objPOBin.CanceledQty) * objPOBin.ConvFactor;
						}
						else
						{
							// When reversing, the transferred but unshipped amount comes back as a
							// positive quantity. For example, 3 transferred and 1 shipped with
							// factor 1 give Quantity 2 and Transferred -2.
							rOriginal = (objPOBin.TransferedQty - objPOBin.ShippedQty) * objPOBin.ConvFactor;
							rTransfered = -rOriginal;
							rCanceledOutstanding = -(objPOBin.Quantity - objPOBin.CanceledQty) * objPOBin.ConvFactor;
						}

						// Bins with nothing left to move produce no line.
						if (rOriginal != 0)
						{
							objDetail = this.CreateTransferDetail();
							objDetail.LineNumber = objPO.Details[i].LineNumber;
							objDetail.ItemID = objPO.Details[i].ItemID;
							objDetail.Item = objPO.Details[i].Item_obj.Item;
							objDetail.ItemDesc = objPO.Details[i].Item_obj.Description;

							// Serialized items keep the PO bin's serial number when reversing.
							if (objPO.Details[i].Item_obj.Serialized)
							{
								if (!bReversing)
								{
									objDetail.SerialNumber = "?????????";
								}
								else
								{
									objDetail.SerialNumber = objPOBin.SerialNumber;
								}
							}
							objDetail.UM = objPO.Details[i].UM;
							objDetail.Quantity = rOriginal;
							objDetail.StockTypeID = objPOBin.StockTypeID;
							objDetail.SourceStockTypeID = 0;

							// need to know this for updating PO
							objDetail.PODetailBinID = objPOBin.ID;
							objDetail.Ordered = rCanceledOutstanding;
							objDetail.Canceled = 0;
							objDetail.Transferred = rTransfered;
							objDetail.WarehouseID = objPOBin.WarehouseID;
							objDetail.BranchID = objPOBin.BranchID;
							objDetail.DivisionID = objPOBin.DivisionID;
							objDetail.BalanceSheetGroupID = objPOBin.BalanceSheetGroupID;
							objDetail.BinID = objPOBin.BinID;

							//No Bins for non-stocked items
							objDetail.Bins.Clear();

							//if the transfer warehouse source is passed in, use it and get the s/t for that warehouse
							if (lSourceWarehouseID != Basic.IDNull && objPO.Details[i].Stocked)
							{
								objBin = new CoICDetailBin();
								objBin.WarehouseID = lSourceWarehouseID;
								objBin.BinID = objIC.FindItemDefaultBinID("ICTS", objDetail.ItemID, ref lSourceWarehouseID);
								objBin.Quantity = objDetail.Quantity;

								// Populate fills the rest of the bin from its IDs, and the line's
								// source stock type is then taken from that bin.
								objBin.Populate();
								objDetail.SourceStockTypeID = objBin.StockTypeID;
								objDetail.Bins.Add(objBin);
								objBin = null;
							}
				
							this.Details.Add(objDetail);
							objDetail = null;
						}
					}
				}
			}
			objPO = null;
			objIC = null;

			return 0;
		}
		#endregion
	}
}
