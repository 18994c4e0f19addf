/*
 * Keeps the subcomponents attached to one parent equipment record and turns changes to them into
 * inventory postings. Load fills the collection from a stored procedure and records each row's
 * original ID, quantity and consumed flag. After callers edit the items, CreateBuild turns each
 * change into build details; when the host is in stock it also adds production (mfg) materials for
 * consumed items and transfer details for attached ones. Save then writes the dirty items, those
 * documents and the build in one transaction, so CreateBuild must run first.
 * CompareWithTransactionDetails separately matches the non-consumed items against the child lines
 * of a sales transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	#region CoSCEquipmentSubComponents

	[System.Runtime.InteropServices.ProgId("CoSCEquipmentSubComponents_NET.CoSCEquipmentSubComponents")]
	public class CoSCEquipmentSubComponents
	{
		#region CONSTANTS

		/// <summary>
		/// Used as the source tag for message-string lookups, transaction names and balance-sheet
		/// group lookups.
		/// </summary>
		private const string ME_NAME = "CoSCEquipmentSubComponents";

		#endregion CONSTANTS

		#region FIELDS AND PROPERTIES

		/// <summary>
		/// Backing store for the items; always reach it through _col, which creates it on first use
		/// so no method sees null.
		/// </summary>
		CoCollection<CoSCEquipmentSubComponent> _m_col;
		/// <summary>
		/// Item returns null for every index while this is 0, so any method that reads items
		/// through Item needs it set first, either by Load or by the ParentEquipmentID setter.
		/// </summary>
		int _lParentEquipmentID;
		/// <summary>
		/// Filled once by the HostEquipment getter from _lParentEquipmentID and then reused;
		/// changing the parent ID later does not reload it.
		/// </summary>
		CoSCEquipment _oHostEquipment;
		/// <summary>
		/// Set only through HostIsInStock. It decides whether CreateBuild creates the mfg and
		/// transfer and whether Save saves them. It must hold the same value from CreateBuild to
		/// Save, because Save reads _oMfg and _oTransfer when it is true.
		/// </summary>
		bool _bHostIsInStock;
		bool _bHostIsFixedAsset;
		/// <summary>
		/// Overwritten from every loaded row; Load does not reset it, so a load that returns no
		/// rows keeps the previous value.
		/// </summary>
		string _strParentEquipmentNumber = "";
		/// <summary>
		/// Recomputed only by Load; later edits, additions or removals do not change it.
		/// </summary>
		bool _bNonConsumedExist;
		/// <summary>
		/// Cached result and done-flag for HostIsValidForItemChange, so the sales-order query runs
		/// at most once per instance.
		/// </summary>
		bool _bHostIsValidForItemChange = false;
		bool _bHostIsValidForItemChangeChecked = false;
		/// <summary>
		/// Created by CreateBuild and consumed by Save; all three stay null until CreateBuild runs.
		/// </summary>
		CoSCEquipmentBuild _oBuild;
		CoICMfg _oMfg;
		CoICTransfer _oTransfer;

		CoCollection<CoSCEquipmentSubComponent> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCEquipmentSubComponent>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}

		/// <summary>
		/// Returns the same object as EquipmentBuild, and both are null until CreateBuild has run.
		/// </summary>
		public CoSCEquipmentBuild Build
		{
			get
			{
				return _oBuild;
			}
		}

		public string ParentEquipmentNumber
		{
			get
			{
				return _strParentEquipmentNumber;
			}
		}

		public int ParentEquipmentID
		{
			get
			{
				return _lParentEquipmentID;
			}
			set
			{
				_lParentEquipmentID = value;
			}
		}

		/// <summary>
		/// Write-only; see _bHostIsInStock for the call order it imposes.
		/// </summary>
		public bool HostIsInStock
		{
			set
			{
				_bHostIsInStock = value;
			}
		}

		public bool HostIsFixedAsset
		{
			get
			{
				return _bHostIsFixedAsset;
			}
			set
			{
				_bHostIsFixedAsset = value;
			}
		}

		/// <summary>
		/// Only the first call with a real bin ID queries the database. The query succeeds when the
		/// host's sales-order bin sits on a line whose net quantity is exactly 1 and that is not
		/// shipped, billed, fulfilled or prebilled. If it fails, strMsg gets a localized message
		/// and the result is false. A bin ID of IDNull means the host is not on a sales order, so
		/// the result is true without a query. strMsg is only written on failure.
		/// </summary>
		public bool HostIsValidForItemChange(int iHostSODetailBinID, ref string strMsg)
		{
			if (_bHostIsValidForItemChangeChecked == false && iHostSODetailBinID != Basic.IDNull)
			{
				SQLString sqlQuery = null;
				Results dbRS = null;

				sqlQuery = new SQLString();
				sqlQuery.Reset();
				// Net quantity is Quantity minus Canceled: a line of 3 with 2 canceled gives 1 and
				// passes, while a line of 2 with none canceled fails.
				sqlQuery.Append("SELECT SODetailBinID FROM SOOrderDetailBins b INNER JOIN SOOrderDetails d ON d.SOID = b.SOID AND d.DetailID = b.DetailID ");
				sqlQuery.Append("WHERE d.Quantity - d.Canceled = 1 AND b.Shipped = 0 AND d.Billed = 0 AND d.Fulfilled = 0 AND d.PreBilled = 0 AND b.SODetailBinID = [@SODetailBinID]");
				sqlQuery.addInt("@SODetailBinID", iHostSODetailBinID);

				if (Connection.ExecuteSQLStringWithRs(sqlQuery, out dbRS) == false)
				{
                    strMsg = Strings.MessageStringGet(ME_NAME, "TheHostIsNotInAValidStateToChangeTheItemIfTheHostIsOnASalesOrderTheSalesOrderItemQuantityMustBe1AndItCantBeShippedFulfilledOrBilled");
					_bHostIsValidForItemChange = false;
				}
				else
				{
					if (_bHostIsValidForItemChangeChecked == false)
					{
						_bHostIsValidForItemChange = true;
					}
				}

                _bHostIsValidForItemChangeChecked = true;
			}
			else
			{
				_bHostIsValidForItemChange = true;
			}

			return _bHostIsValidForItemChange;
		}

		/// <summary>
		/// Reverts subcomponents to their original subcomponent ID which is based on how they were 
		/// loaded from the DB, this is meant to be the orignal part of a revert.
		/// </summary>
		public bool ResetSubcomponentIDFromDB()
		{
			// Each item goes back to the ID that SetOrigSubComponentID stored during Load. Items
			// are read through Item, so the parent ID must be non-zero. The result is true in
			// every case.
			for (int lIndex = 0; lIndex < _col.Count; lIndex++)
			{
				(Item(lIndex)).RevertSubComponentID();
			}

			return true;
		}

		/// <summary>
		/// Reflects only the rows read by the last Load.
		/// </summary>
		public bool NonConsumedExist
		{
			get
			{
				return _bNonConsumedExist;
			}
		}

		/// <summary>
		/// Loaded lazily from _lParentEquipmentID; CreateBuild reads its ID, branch, item, serial
		/// number and asset through this property.
		/// </summary>
		CoSCEquipment HostEquipment
		{
			get
			{
				if (_oHostEquipment == null)
				{
					_oHostEquipment = new CoSCEquipment();
					_oHostEquipment.Load(_lParentEquipmentID);
				}
				return _oHostEquipment;
			}
		}

		/// <summary>
		/// Includes items flagged Deleted by RemoveByIndex; CountNonDeleted gives the live count.
		/// </summary>
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

		/// <summary>
		/// Copied onto the mfg by CreateBuild. When it is not IDNull, CreateMfgMaterial fills the
		/// asset removal costs instead of inventory cost overrides.
		/// </summary>
		public int AssetID
		{
			get;set;
		} = Basic.IDNull;

		public currency AssetCostOrBasis
		{
			get;set;
		} = (currency)0;

		public currency AssetAccumDepr
		{
			get;set;
		} = (currency)0;

		public string AssetNumber
		{
			get;set;
		} = "";

		/// <summary>
		/// Copied by CreateBuild onto the mfg as its asset GL account; AssetAccumDeprGLID below
		/// goes to the mfg's accumulated depreciation account.
		/// </summary>
		public int AssetGLID
		{
			get;set;
		} = Basic.IDNull;

		public int AssetAccumDeprGLID
		{
			get;set;
		} = Basic.IDNull;

		public CoSCEquipmentBuild EquipmentBuild
		{
			get
			{
				return _oBuild;
			}
		}

		/// <summary>
		/// Load resets it to IDNull and CreateBuild sets it. When it is not IDNull, the mfg
		/// produces this item under the host's serial number and consumes the host's old item. Save
		/// copies it onto the build.
		/// </summary>
		public int NewEquipItemID
		{
			get;set;
		} = Basic.IDNull;

		#endregion FIELDS AND PROPERTIES

		#region CONSTRUCTION

		#endregion CONSTRUCTION

		#region DB FUNCTIONS

		#region LOAD

		/// <summary>
		/// Clears the collection, runs SC_GetSubComponents for the parent and builds one item per
		/// row. It returns true whenever no exception occurs, including when the procedure returns
		/// no rows. On an exception the results are closed and the exception is reissued.
		/// </summary>
		public bool Load(int lEquipmentID)
		{
			Results dbRS = null;

			try
			{
				// Set before Clear, because Clear reaches items through Item, which returns null
				// while the parent ID is 0.
				_lParentEquipmentID = lEquipmentID;

				CoSCEquipmentSubComponent oSubcomponent = null;
				Command cmd = null;
				Clear();
				_bNonConsumedExist = false;

				cmd = new Command();
				cmd.SetProcedure("SC_GetSubComponents");
				cmd.AddID("@vi_lParentEquipmentID", _lParentEquipmentID);
				if (Connection.ExecuteCommandWithRs(cmd, out dbRS) == true)
				{
					while (dbRS.HasMoreRecords() == true)
					{
						oSubcomponent = new CoSCEquipmentSubComponent();
						oSubcomponent.SubComponentID = dbRS.NZFieldValueInt("SubcomponentID");
						// Records the loaded ID so ResetSubcomponentIDFromDB can restore it after
						// edits.
						oSubcomponent.SetOrigSubComponentID();
						oSubcomponent.ParentEquipmentID = _lParentEquipmentID;
						oSubcomponent.ChildEquipmentID = dbRS.NZFieldValueInt("ChildEquipmentID");
						oSubcomponent.ChildItemID = dbRS.NZFieldValueInt("ChildItemID");
						oSubcomponent.EquipmentNumber = dbRS.NZFieldValueString("EquipmentNumber");
						oSubcomponent.Item = dbRS.FieldValueString("Item");
						oSubcomponent.ItemDescription = dbRS.FieldValueString("Description");
						oSubcomponent.MakeName = dbRS.NZFieldValueString("Make");
						oSubcomponent.ModelName = dbRS.NZFieldValueString("Model");
						oSubcomponent.SerialNumber = dbRS.NZFieldValueString("SerialNumber");
						oSubcomponent.Quantity = dbRS.NZFieldValueInt("Quantity");
						// OrigQuantity and OrigConsumed keep the loaded state; CreateBuild uses
						// them when consumption is switched without a quantity change.
						oSubcomponent.OrigQuantity = oSubcomponent.Quantity;
						oSubcomponent.Permanent = dbRS.FieldValueBool("Permanent");
						oSubcomponent.Serialized = dbRS.FieldValueBool("Serialized");
						// An item counts as stocked when its row carries any inventory code ID
						// other than IDNull.
						oSubcomponent.Stocked = (dbRS.NZFieldValueID("InventoryCodeID") != Basic.IDNull);
						oSubcomponent.Consumed = dbRS.FieldValueBool("Consumed");
						oSubcomponent.OrigConsumed = oSubcomponent.Consumed;
						oSubcomponent.Cost = dbRS.FieldValueCurrency("Cost");
						// Both removal costs start at the loaded cost; CreateMfgMaterial passes
						// one of them to the mfg material, depending on whether the collection has
						// an asset.
						oSubcomponent.InventoryRemovalCost = oSubcomponent.Cost;
						oSubcomponent.AssetCostOrBasisRemovalCost = oSubcomponent.Cost;
						oSubcomponent.SerialID = dbRS.NZFieldValueInt("SerialID");
						oSubcomponent.AssetID = dbRS.NZFieldValueInt("AssetID");

						// Every row belongs to the same parent, so the value read from the last
						// row is the one kept.
						_strParentEquipmentNumber = dbRS.FieldValueString("ParentEquipmentNumber");	//this is the name of the parent equipment that the subcomponents belong to
						_col.Add(oSubcomponent);

						if (oSubcomponent.Consumed == false)
						{
							_bNonConsumedExist = true;
						}

						oSubcomponent = null;
						dbRS.MoveNext();
					}
				}

				// Runs whether or not the command returned rows.
				Connection.CloseResults(dbRS);
				cmd = null;

				// Cleared so a new item ID chosen for an earlier build does not carry into the
				// next CreateBuild or Save.
				NewEquipItemID = Basic.IDNull;

				return true;
			}
			catch (Exception e)
			{
				Connection.CloseResults(dbRS);
				throw Exceptions.Utils.ReissuedException(e);
			}
		}

		/// <summary>
		/// Returns the quoted serial numbers of items with a SerialID above 0 that are not deleted,
		/// each followed by a comma, and recurses into each such item's child subcomponents.
		/// Skipped items also hide their children. Two matching items give two quoted serials and a
		/// trailing comma. With no matches the result is an empty string, and callers must deal
		/// with the trailing comma.
		/// </summary>
		public string GetCommaSepSerials()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Empty);

			sb = new StringBuilder("");

			for (int i = 0; i < this._col.Count; i++)
			{
				//don't include the 'virtual' subcomponents (like room(s) or the essential kit(s))
				//or any that are to be deleted
				if ((Item(i).SerialID > 0) && !Item(i).Deleted)
				{
					sb.Append(Basic.SQLQuotedString(Item(i).SerialNumber) + ",");
					if (Item(i).get_ChildSubcomponents() != null)
					{
						sb.Append(Item(i).get_ChildSubcomponents().GetCommaSepSerials());
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Lists the ChildItemID of every plain item, meaning one with ChildEquipmentID 0, as " 12,
		/// 40," for items 12 and 40. Unlike the serial and equipment lists, it does not skip
		/// deleted items and does not recurse into children.
		/// </summary>
		public string GetCommaSepItems()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Empty);

			sb = new StringBuilder("");

			foreach (var item in this._col)
			{
				if (item.ChildEquipmentID == 0)
				{
					sb.Append($" {item.ChildItemID.ToString()},");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Get all the child equipment IDs
		/// </summary>
		/// <returns></returns>
		public string GetCommaSepEquips()
		{
			// Same format as GetCommaSepItems, for child equipment IDs above 0 on items that are
			// not deleted. It recurses into each included item's children, so equipment 5 holding
			// equipment 9 gives " 5, 9,".
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Empty);
			CoSCEquipmentSubComponent oSubcomponent = null;

			sb = new StringBuilder("");

			for (int i = 0; i < this._col.Count; i++)
			{
				oSubcomponent = this._col[i];

				//don't include the 'virtual' subcomponents (like room(s) or the essential kit(s))
				//or any that are to be deleted
				if ((oSubcomponent.ChildEquipmentID > 0) && !oSubcomponent.Deleted)
				{
					sb.Append($" {oSubcomponent.ChildEquipmentID.ToString()},");
					if (oSubcomponent.get_ChildSubcomponents() != null)
					{
						sb.Append(oSubcomponent.get_ChildSubcomponents().GetCommaSepEquips());
					}
				}
				oSubcomponent = null;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Appends the item as given, with no duplicate check and no change to its parent ID.
		/// </summary>
		public void AddSubComponent(CoSCEquipmentSubComponent Item)
		{
			this._col.Add(Item);
		}

		/// <summary>
		/// Update the SerialNumber on the Subcomponents
		/// </summary>
		/// <param name="lChildItemID"></param>
		/// <param name="currentSerialNumber"></param>
		/// <param name="newSerialNumber"></param>
		public static void UpdateSerialNumberForItem(int lChildItemID, string currentSerialNumber, string newSerialNumber)
		{
			// Changes the serial on every subcomponent row that holds this child item with the
			// current serial, across all parent equipment. Only the database is updated; loaded
			// collections keep the old value until reloaded.
			Results dbRS = null;
			string sSQL = "UPDATE SCEquipmentSubcomponents\n" +
						  "SET    SerialNumber = [@newSerialNumber]\n" +
						  "WHERE  ChildItemID = [@ChildItemID]\n" +
						  "AND    SerialNumber = [@currentSerialNumber]";

			SQLString sqlQuery = new SQLString(sSQL);

			sqlQuery.addInt("@ChildItemID", lChildItemID);
			sqlQuery.addString("@currentSerialNumber", currentSerialNumber);
			sqlQuery.addString("@newSerialNumber", newSerialNumber);

			Connection.ExecuteSQLString(sqlQuery);
		}

		/// <summary>
		/// Items added since Load are dropped from the collection outright. Loaded items stay in
		/// place with Deleted set, so Count still includes them while CountNonDeleted and the comma
		/// lists leave them out. The result is true whenever Item returns an item.
		/// </summary>
		public bool RemoveByIndex(int iIndex)
		{
			bool bResult = false;

			bResult = false;
			if ((Item(iIndex)).Added == true)
			{
				_col.Remove(iIndex);
			}
			else
			{
				Item(iIndex).Deleted = true;
			}
			bResult = true;

			return bResult;
		}

		public int FindEquipment(int lChildEquipmentID)
		{
			// The loop does not stop at a hit, so the index of the last matching child equipment
			// is returned. Deleted items can match. IDs of 0 or less give INDEX_INVALID without a
			// search.
			int lIndex = Consts.INDEX_INVALID;

			lIndex = Consts.INDEX_INVALID;
			if (lChildEquipmentID > 0)
			{
				for (int i = 0; i < this._col.Count; i++)
				{
					if ((Item(i)).ChildEquipmentID == lChildEquipmentID)
					{
						lIndex = i;
					}
				}
			}

			return lIndex;
		}

		/// <summary>
		/// Find the specific subcomponent
		/// </summary>
		/// <param name="lSubcomponentID">The unique ID of the subcomponent search for</param>
		/// <returns></returns>
		public int FindSubcomponent(int lSubcomponentID)
		{
			// Same search as FindEquipment but on SubComponentID; the last match wins.
			int lIndex = Consts.INDEX_INVALID;

			lIndex = Consts.INDEX_INVALID;
			if (lSubcomponentID > 0)
			{
				for (int i = 0; i < this._col.Count; i++)
				{
					if ((Item(i)).SubComponentID == lSubcomponentID)
					{
						lIndex = i;
					}
				}
			}

			return lIndex;
		}

		/// <summary>
		/// Let's go deeper, this is one level deeper but could still be more than one level from the top!
		/// </summary>
		/// <param name="lSubcomponentID"></param>
		/// <returns></returns>
		public int FindDeepSubcomponent(int lSubcomponentID)
		{
			// Checks each item at this level and then, depth first, its child subcomponents,
			// stopping at the first hit. An index found in a child collection is that child's own
			// index, not an index into this collection.
			int lIndex = Consts.INDEX_INVALID;
			CoSCEquipmentSubComponent oSubcomponent;

			if (lSubcomponentID > 0)
			{
				for (int i = 0; i < this._col.Count; i++)
				{
					oSubcomponent = this._col[i];

					if (oSubcomponent.SubComponentID == lSubcomponentID)
					{
						lIndex = i;
						break;
					}

					if (oSubcomponent.get_ChildSubcomponents() != null)
					{
						lIndex = oSubcomponent.get_ChildSubcomponents().FindDeepSubcomponent(lSubcomponentID);

						if (lIndex > 0)
						{
							break;
						}
					}
				}
			}

			return lIndex;
		}

		/// <summary>
		/// Matches plain items (ChildEquipmentID 0) of the given item. A serialized item must also
		/// have the same serial, while a non-serialized item matches whatever serial is passed. The
		/// last match is returned.
		/// </summary>
		public int FindItem(int lChildItemID, string sSerialNumber)
		{
			int lIndex = Consts.INDEX_INVALID;

			lIndex = Consts.INDEX_INVALID;
			if (lChildItemID > 0)
			{
				for (int i = 0; i < this._col.Count; i++)
				{
					if ((Item(i)).ChildItemID == lChildItemID && (Item(i)).ChildEquipmentID == 0
                        && ((Item(i)).SerialNumber == sSerialNumber || Item(i).Serialized == false))
                    {
						lIndex = i;
					}
				}
			}

			return lIndex;
		}

		/// <summary>
		/// Returns null for every index while the parent ID is 0, even if items have been added.
		/// Otherwise the index goes straight to the collection without a range check here, and
		/// callers such as Clear and RemoveByIndex dereference the result.
		/// </summary>
		public CoSCEquipmentSubComponent Item(int lItemID)
		{
			CoSCEquipmentSubComponent oItem = null;

			if (_lParentEquipmentID == 0)
			{
				return oItem;
			}

			oItem = _col[lItemID];

			return oItem;
		}

		/// <summary>
		/// Reads _col directly, so unlike Item it works while the parent ID is 0.
		/// </summary>
		public int CountNonDeleted()
		{
			int lCount = 0;
			for (int i = 0; i < this._col.Count; i++)
			{
				if ((_col[i]).Deleted == false)
				{
					lCount++;
				}
			}

			return lCount;
		}

		#endregion Load

		#region CreateBuild

		/// <summary>
		/// Passes IDNull as the new item ID, so the host keeps its current item.
		/// </summary>
		public void CreateBuild(DateTime dTransDate, int lngDateperiod, int lngPeriod, string strBuildNumber, string strDescription
		                        , int iSOID, int iSODetailBinID, string sLinkedTransactionNumber, bool bSerialNumberNeedsToBeAllocated
		                        , bool bAffectInventory)
		{
			CreateBuild(dTransDate, lngDateperiod, lngPeriod, strBuildNumber, strDescription, iSOID, iSODetailBinID
				   , sLinkedTransactionNumber, bSerialNumberNeedsToBeAllocated, bAffectInventory, Basic.IDNull);
		}

		/// <summary>
		/// The build header is always created. When the host is in stock, the mfg outputs the host
		/// as one unit at its current location and a transfer is prepared. Each item with a
		/// quantity change, or a consumption switch, then becomes mfg materials, transfer details
		/// and build details. The detail counters are running counts stored on build details;
		/// UpdateBuildCost later joins on the material number. When the host is not in stock, the
		/// material and transfer helpers return at once but counters and build details still
		/// advance.
		/// </summary>
		public void CreateBuild(DateTime dTransDate, int lngDateperiod, int lngPeriod, string strBuildNumber, string strDescription
								, int iSOID, int iSODetailBinID, string sLinkedTransactionNumber, bool bSerialNumberNeedsToBeAllocated
		                        , bool bAffectInventory, int iNewEquipItemID)
		{
			SQLString sqlQuery = null;
			Results dbRS = null;
			CoIC oIC = null;
			CoICDetailBin oBin = null;
			CoICInventorySerialized _oInvSerial = null;
			int iHostBuildToWarehouseID = 0;
			int iHostBuildToWarehouseTypeID = Basic.IDNull;
			int iHostBuildToBinID = 0;
			int iHostBuildToStockTypeID = 0;
			int iHostBuildToBranchID = Basic.IDNull;
			int iMfgMaterialDetailID = Basic.IDNull;
			int iTransferDetailID = 0;
			int iLaborGLID = 0;
			int iOverHeadGLID = 0;
			int iHostSrcWarehouseID = 0;
			int iHostSrcBinID = 0;
			int iHostSrcStockTypeID = 0;

            // Stored on the instance so Save can copy it onto the build.
            NewEquipItemID = iNewEquipItemID;
			//make the build
			//besides the actual Build, we will also make a
			//Transfer if present, as well as a Mfg
			//which one will be saved will actually depend
			//on the circumstance
			//the MfgMaterialDetailID or TransferDetailID values will
			//be assigned appropriately as needed
			_oBuild = new CoSCEquipmentBuild();
			_oBuild.EquipmentID = this.HostEquipment.ID;
			_oBuild.BuildNumber = strBuildNumber;
			_oBuild.BuildDate = dTransDate;
			_oBuild.Period = lngPeriod;
			_oBuild.DatePeriod = lngDateperiod;
			_oBuild.Description = strDescription;
			_oBuild.BranchID = HostEquipment.BranchID;
			_oBuild.SOID = iSOID;
			_oBuild.SODetailBinID = iSODetailBinID;
			_oBuild.LinkedTransactionNumber = sLinkedTransactionNumber;
			_oBuild.SerialNumberNeedToBeAllocated = bSerialNumberNeedsToBeAllocated;

			// Everything in this block is skipped when the host is not in stock. In that case the
			// GL IDs stay 0, so any consumed item with a warehouse and a quantity change reaches
			// the throw below when inventory is affected.
			if (_bHostIsInStock)
			{
				_oBuild.NewEquipItemID = NewEquipItemID;
				//make the production
				oIC = new CoIC();
                // An assembly-type mfg is used when the host changes item; otherwise a
                // refurbish-type mfg, with its type set again explicitly.
                if (iNewEquipItemID != Basic.IDNull)
				{
					_oMfg = oIC.Mfgs.Create(CoICMfg.eMfgType.mfgAS);
				}
				else
				{
					_oMfg = oIC.Mfgs.Create(CoICMfg.eMfgType.mfgRF);
					_oMfg.MfgType = CoICMfg.eMfgType.mfgRF;
				}

				_oTransfer = new CoICTransfer();

                oBin = new CoICDetailBin();
                // The host's current warehouse, bin, stock type, branch and division come from its
                // serialized inventory record. The output bin quantity is 1 because the host is a
                // single serialized unit.
                _oInvSerial = oIC.RetrieveInventorySerialized(this.HostEquipment.ItemID, this.HostEquipment.SerialNumber);

                oBin.WarehouseID = _oInvSerial.WarehouseID;
                iHostSrcWarehouseID = oBin.WarehouseID;
                iHostBuildToWarehouseTypeID = _oInvSerial.WarehouseTypeID;
                iHostBuildToBranchID = _oInvSerial.BranchID;
                int iHostBuildToDivisionID = _oInvSerial.DivisionID;
                
                oBin.BinID = _oInvSerial.BinID;
                iHostSrcBinID = oBin.BinID;
                
                oBin.StockTypeID = _oInvSerial.StockTypeID;
                iHostSrcStockTypeID = oBin.StockTypeID;
                
                oBin.BranchID = iHostBuildToBranchID;
                oBin.DivisionID = iHostBuildToDivisionID;
                oBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBin.BranchID, oBin.DivisionID, ME_NAME);
                oBin.Quantity = 1;
                _oMfg.Bins.Add(oBin);
                _oInvSerial = null;

				_oBuild.WarehouseID = iHostSrcWarehouseID;
				_oBuild.BinID = iHostSrcBinID;

				// Read from the inventory admin settings; consumed items need both to be non-zero
				// (see the check in the loop).
				iLaborGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.INV_ADMIN, "MfgLaborGLID");
				iOverHeadGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.INV_ADMIN, "MfgOverheadGLID");

				_oMfg.MFGNumber = "(Next)";
				_oMfg.Description = "Equipment Build (Consumed accessories)" + (strDescription.Length > 0 ? " : " + strDescription : "");
				_oMfg.Quantity = 1;
				_oMfg.StdOverhead = (currency)0;
				_oMfg.TransDate = dTransDate;
				_oMfg.DatePeriod = lngDateperiod;
				_oMfg.Period = lngPeriod;
				_oMfg.BranchID = iHostBuildToBranchID;
                _oMfg.DivisionID = iHostBuildToDivisionID;
                _oMfg.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(_oMfg.BranchID, _oMfg.DivisionID, ME_NAME);
                _oMfg.LaborGLID = iLaborGLID;
				_oMfg.OverheadGLID = iOverHeadGLID;
				_oMfg.StockTypeID = _oMfg.Bins[0].StockTypeID;
				// With a new item ID the mfg outputs that item under the host's existing serial,
				// which is how an item change is posted; otherwise it outputs the host's own item
				// again.
				_oMfg.ItemID = (iNewEquipItemID == Basic.IDNull ? this.HostEquipment.ItemID : iNewEquipItemID);
				_oMfg.SerialNumber = this.HostEquipment.SerialNumber;
				_oMfg.ItemID_Obj = oIC.Items[_oMfg.ItemID];
				_oMfg.InventoryGLID = _oMfg.ItemID_Obj.InventoryCode.InventoryGLID;
				_oMfg.InventoryDeptID = _oMfg.ItemID_Obj.InventoryCode.InventoryDeptID;
				_oMfg.AdjGLID = _oMfg.ItemID_Obj.InventoryCode.AdjGLID;
				_oMfg.AdjDeptID = _oMfg.ItemID_Obj.InventoryCode.InventoryDeptID;
				_oMfg.AssetID = this.AssetID;
				_oMfg.AssetGLID = this.AssetGLID;
				_oMfg.AccumDeprGLID = this.AssetAccumDeprGLID;

				// The transfer type ID is chosen only by HostIsFixedAsset.
				_oTransfer.TransferTypeID = (HostIsFixedAsset ? 2 : 1);
				_oTransfer.TransferNumber = "(Next)";
				_oTransfer.TransDate = dTransDate;
				_oTransfer.DatePeriod = lngDateperiod;
				_oTransfer.Period = lngPeriod;
				_oTransfer.Description = "Equipment Build (Attached accessories)" + (strDescription.Length > 0 ? " : " + strDescription : "");
				_oTransfer.BranchID = HostEquipment.BranchID;

				// The build-to location starts as the host's own source location.
				iHostBuildToWarehouseID = iHostSrcWarehouseID;
				iHostBuildToBinID = iHostSrcBinID;
				iHostBuildToStockTypeID = iHostSrcStockTypeID;
			}

			iMfgMaterialDetailID = 0;
			iTransferDetailID = 0;
			bool bMfgMaterialDetailAdded = false;
			bool bTransDetailAdded = false;
			CoICBin oAssembledBin = null;
			int iDummyBinID = Basic.IDNull;
			iMfgMaterialDetailID = 0;
			iTransferDetailID = 0;

			// For an item change, the host's old item is added as a material with quantity 1 at
			// the cost stored for its serial in ICSerialNumbers, so the mfg consumes the old item
			// while producing the new one. If no serial row is found, no material is added. The
			// flags are reset at the top of the loop, so this material gets no build detail.
			if (iNewEquipItemID != Basic.IDNull)
			{
				CoSCEquipmentSubComponent newEquipSub = new CoSCEquipmentSubComponent();
				newEquipSub.AssetID = this.HostEquipment.AssetID;
				newEquipSub.OverrideCost = false;

				sqlQuery = new SQLString();
				sqlQuery.Reset();
				sqlQuery.Append("SELECT i.cost FROM ICSerialNumbers i  WHERE i.SerialNumber = [@SerialNumber] AND i.ItemID = [@ItemID]");
				sqlQuery.addString("@SerialNumber", this.HostEquipment.SerialNumber);
				sqlQuery.addInt("@ItemID", this.HostEquipment.ItemID);

				if (Connection.ExecuteSQLStringWithRs(sqlQuery, out dbRS) == true)
				{					
					CreateMfgMaterial(newEquipSub, _oMfg, oIC, this.HostEquipment.ItemID, this.HostEquipment.SerialNumber
							, 1, iHostSrcWarehouseID, iHostSrcBinID, dbRS.FieldValueCurrency("Cost"));

                    iMfgMaterialDetailID++;
					bMfgMaterialDetailAdded = true;
				}
				Connection.CloseResults(dbRS);
				sqlQuery = null;
			}
			//go through the subcomponents adding Consumed ones to MFG / nonConsumed to Transfer
			//if the equipment is not in stock or the user has elected to not do inventory then we don't do any of this
			//going through the subcomponents adding Consumed ones to MFG / nonConsumed to Transfer
			for (int lIndex = 0; lIndex < this._col.Count; lIndex++)
			{
				bMfgMaterialDetailAdded = false;
				bTransDetailAdded = false;
				iDummyBinID = Basic.IDNull;
				// Main case: inventory is affected, the item has a warehouse, and its quantity
				// changed.
				if (bAffectInventory == true && Item(lIndex).WarehouseID > 0 && !(Item(lIndex).ChangeQuantity == 0))
				{
					if (Item(lIndex).Consumed == true)
					{
						// Production options must be configured before any consumption is posted;
						// this raises an informational exception instead of building an incomplete
						// mfg.
						if (iLaborGLID == 0 || iOverHeadGLID == 0)
						{
							string strMsg = "The Inventory | Production options must be completely configured before doing consumptions.";
							throw new InformationalException(strMsg);
						}

						// Both signs make the same call. A positive change consumes the accessory
						// into the host; a negative change returns it, and for negative quantities
						// CreateMfgMaterial also carries the item's cost.
						if (Item(lIndex).ChangeQuantity > 0)
						{
							CreateMfgMaterial(Item(lIndex), _oMfg, oIC, Item((lIndex)).ChildItemID, Item(lIndex).SerialNumber, Item(lIndex).ChangeQuantity, Item(lIndex).WarehouseID, Item(lIndex).BinID, Item(lIndex).Cost);
							iMfgMaterialDetailID = iMfgMaterialDetailID + 1;
							bMfgMaterialDetailAdded = true;
						}
						else if (Item(lIndex).ChangeQuantity < 0)
						{
							CreateMfgMaterial(Item(lIndex), _oMfg, oIC, Item((lIndex)).ChildItemID, Item(lIndex).SerialNumber, Item(lIndex).ChangeQuantity, Item((lIndex)).WarehouseID, Item((lIndex)).BinID, Item((lIndex)).Cost);
							iMfgMaterialDetailID = iMfgMaterialDetailID + 1;
							bMfgMaterialDetailAdded = true;
						}

						// The build detail for a consumed item records the host's bin as its
						// destination.
						iDummyBinID = iHostSrcBinID;
					}
					else
					{
						int iDestBinID = Basic.IDNull;
						if (Item(lIndex).ChangeQuantity > 0)
						{
							//Get the assembled bin
							if (oAssembledBin == null)
							{
								oAssembledBin = GetAssembledBin(iHostSrcWarehouseID);
							}

							if (oAssembledBin.ID != Basic.IDNull)
							{
								iDestBinID = oAssembledBin.ID;
							}
							else
							{
								iDestBinID = iHostSrcBinID;
							}

							// Attaching moves the accessory from its own warehouse and bin into
							// the host's warehouse at the chosen bin. True marks the linked
							// transaction as transferred to.
							CreateTransferItem(_oTransfer, oIC, Item(lIndex).ChildItemID, Item(lIndex).SerialNumber, Item(lIndex).SerialID, Item(lIndex).ChangeQuantity, Item(lIndex).WarehouseID, Item(lIndex).BinID, iHostSrcWarehouseID, iHostBuildToWarehouseTypeID, iDestBinID
											   , iHostBuildToBranchID, iHostSrcStockTypeID, Item(lIndex).AssetID, Item(lIndex).SOID, Item(lIndex).SODetailBinID, Item(lIndex).LinkedTransactionNumber, true, Item(lIndex).Quantity);

							iDummyBinID = iDestBinID;
							iTransferDetailID = iTransferDetailID + 1;
							bTransDetailAdded = true;
						}
						else if (Item(lIndex).ChangeQuantity < 0)
						{
							int srcBinID = Basic.IDNull;
							// A serialized accessory being removed is taken from wherever its
							// serial currently sits. If no serial row is found, the source bin
							// stays IDNull. A non-serialized one comes from the assembled bin or
							// else the host's bin.
							if (Item(lIndex).SerialNumber.Length > 0)
							{
								sqlQuery = new SQLString();
								sqlQuery.Reset();
								sqlQuery.Append("SELECT b.WarehouseID, i.BinID, b.StockTypeID FROM ICSerialNumbers i INNER JOIN ICBins b ON b.BinID = i.BinID WHERE i.SerialNumber = [@SerialNumber] AND i.ItemID = [@ItemID]");
								sqlQuery.addString("@SerialNumber", Item(lIndex).SerialNumber);
								sqlQuery.addInt("@ItemID", Item(lIndex).ChildItemID);

								if (Connection.ExecuteSQLStringWithRs(sqlQuery, out dbRS) == true)
								{
									iHostBuildToWarehouseID = dbRS.FieldValueInt("WarehouseID");
									srcBinID = dbRS.FieldValueInt("BinID");
									iHostBuildToStockTypeID = dbRS.FieldValueInt("StockTypeID");
								}
								Connection.CloseResults(dbRS);
								sqlQuery = null;
							}
							else
							{
								//Get the assembled bin
								if (oAssembledBin == null)
								{
									oAssembledBin = GetAssembledBin(iHostBuildToWarehouseID);
								}
								if (oAssembledBin.ID != Basic.IDNull)
								{
									srcBinID = oAssembledBin.ID;
								}
								else
								{
									srcBinID = iHostBuildToBinID;
								}
							}
							// The change is negated so the transfer quantity is positive: a change
							// of -2 moves 2 units from the host's location back to the item's own
							// warehouse and bin, with false marking the linked transaction as
							// transferred from.
							CreateTransferItem(_oTransfer, oIC, Item(lIndex).ChildItemID, Item(lIndex).SerialNumber, Item(lIndex).SerialID, -(Item(lIndex).ChangeQuantity), iHostBuildToWarehouseID, srcBinID, Item(lIndex).WarehouseID, Item(lIndex).WarehouseTypeID, Item(lIndex).BinID, Item(lIndex).BranchID, iHostBuildToStockTypeID, Item(lIndex).AssetID, Item(lIndex).SOID, Item(lIndex).SODetailBinID, Item(lIndex).LinkedTransactionNumber, false, Item(lIndex).Quantity);
							iDummyBinID = srcBinID;
							iTransferDetailID = iTransferDetailID + 1;
							bTransDetailAdded = true;
						}
					}
				}
				else if (bAffectInventory == true && Item(lIndex).WarehouseID <= 0 && Item(lIndex).Consumed == true && Item(lIndex).ChangeQuantity < 0)
				{
					CreateMfgMaterial(Item(lIndex), _oMfg, oIC, Item((lIndex)).ChildItemID, Item(lIndex).SerialNumber, Item(lIndex).ChangeQuantity, iHostSrcWarehouseID, iHostSrcBinID, Item(lIndex).Cost);
					iDummyBinID = iHostSrcBinID;
					iMfgMaterialDetailID = iMfgMaterialDetailID + 1;
					bMfgMaterialDetailAdded = true;
				}
				else if (bAffectInventory == true && Item(lIndex).ChangeQuantity == 0 && Item(lIndex).OrigConsumed == true && Item(lIndex).ConsumptionHasChanged == true)
				{
					int iOriginalDestBinID = Basic.IDNull;
					//Get the assembled bin
					if (oAssembledBin == null)
					{
						oAssembledBin = GetAssembledBin(iHostSrcWarehouseID);
					}

					if (oAssembledBin.ID != Basic.IDNull)
					{
						iOriginalDestBinID = oAssembledBin.ID;
					}
					else
					{
						iOriginalDestBinID = iHostSrcBinID;
					}
					CreateMfgMaterial(Item(lIndex), _oMfg, oIC, Item((lIndex)).ChildItemID, Item(lIndex).SerialNumber, -(Item(lIndex).OrigQuantity), iHostSrcWarehouseID, iOriginalDestBinID, Item((lIndex)).Cost);

					Item(lIndex).WarehouseID = iHostSrcWarehouseID;
					Item(lIndex).BinID = iOriginalDestBinID;
					iDummyBinID = iOriginalDestBinID;
					iMfgMaterialDetailID = iMfgMaterialDetailID + 1;
					bMfgMaterialDetailAdded = true;
				}
				else if (bAffectInventory == true && Item(lIndex).ChangeQuantity == 0 && Item(lIndex).OrigConsumed == false && Item(lIndex).ConsumptionHasChanged == true)
				{
					int iOriginalDestBinID = Basic.IDNull;
					//Get the assembled bin
					if (oAssembledBin == null)
					{
						oAssembledBin = GetAssembledBin(iHostSrcWarehouseID);
					}

					if (oAssembledBin.ID != Basic.IDNull)
					{
						iOriginalDestBinID = oAssembledBin.ID;
					}
					else
					{
						iOriginalDestBinID = iHostSrcBinID;
					}
					CreateMfgMaterial(Item(lIndex), _oMfg, oIC, Item((lIndex)).ChildItemID, Item(lIndex).SerialNumber, Item(lIndex).OrigQuantity, iHostSrcWarehouseID, iOriginalDestBinID, Item((lIndex)).Cost);

					Item(lIndex).WarehouseID = iHostSrcWarehouseID;
					Item(lIndex).BinID = iOriginalDestBinID;
					iDummyBinID = iOriginalDestBinID;
					iMfgMaterialDetailID++;
					bMfgMaterialDetailAdded = true;
				}
				//put the detail record into the build
				if (Item(lIndex).ChangeQuantity > 0)
				{
					CreateBuildDetail(_oBuild, Item(lIndex).ChildEquipmentID, Item(lIndex).ChildItemID, Item(lIndex).ChangeQuantity, Item(lIndex).SerialNumber, Item(lIndex).Consumed, Item(lIndex).WarehouseID, Item(lIndex).BinID, iDummyBinID, (bMfgMaterialDetailAdded ? iMfgMaterialDetailID : Basic.IDNull), (bTransDetailAdded ? iTransferDetailID : Basic.IDNull), Item(lIndex).SODetailBinID);
				}
				else if (Item(lIndex).ChangeQuantity < 0)
				{
					CreateBuildDetail(_oBuild, Item(lIndex).ChildEquipmentID, Item(lIndex).ChildItemID, Item(lIndex).ChangeQuantity, Item(lIndex).SerialNumber, Item(lIndex).Consumed, Item(lIndex).WarehouseID, Item(lIndex).BinID, iDummyBinID, (bMfgMaterialDetailAdded ? iMfgMaterialDetailID : Basic.IDNull), (bTransDetailAdded ? iTransferDetailID : Basic.IDNull), Item(lIndex).SODetailBinID);
				}
				else if (Item(lIndex).ConsumptionHasChanged == true)
				{
					CreateBuildDetail(_oBuild, Item(lIndex).ChildEquipmentID, Item(lIndex).ChildItemID, -(Item(lIndex).OrigQuantity), Item(lIndex).SerialNumber, Item(lIndex).OrigConsumed, Item(lIndex).WarehouseID, Item(lIndex).BinID, iDummyBinID, (bMfgMaterialDetailAdded ? iMfgMaterialDetailID : Basic.IDNull), (bTransDetailAdded ? iTransferDetailID : Basic.IDNull), Item(lIndex).SODetailBinID);

					CreateBuildDetail(_oBuild, Item(lIndex).ChildEquipmentID, Item(lIndex).ChildItemID, Item(lIndex).OrigQuantity, Item(lIndex).SerialNumber, Item(lIndex).Consumed, Item(lIndex).WarehouseID, Item(lIndex).BinID, iDummyBinID, (bMfgMaterialDetailAdded ? iMfgMaterialDetailID : Basic.IDNull), (bTransDetailAdded ? iTransferDetailID : Basic.IDNull), Item(lIndex).SODetailBinID);
				}
			}
			oIC = null;
		}

		/// <summary>
		/// When assembled-bin tracking is disabled, the result is a fresh bin that was never looked
		/// up. When enabled, the warehouse's active default assembled bin is returned. If there is
		/// none, a bin named Assembled is created and made the default, unless a bin of that name
		/// already exists in the warehouse, which raises an informational exception. These database
		/// writes happen as CreateBuild runs, not in Save.
		/// </summary>
		private CoICBin GetAssembledBin(int iWarehouseID)
		{
			CoICBin oAssembledBin = new CoICBin();

			if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.INV_ADMIN, "EnabledAssembledBinTracking") == true)
			{
				Results dbRS = null;
				SQLString sqlQuery = new SQLString();

				sqlQuery.Append("SELECT b.BinID, b.Bin, b.Description, b.StockTypeID ");
				sqlQuery.Append("FROM ICBins b ");
				// A bin qualifies only if it is active and is the bin the warehouse names as its
				// default assembled bin.
				sqlQuery.Append("INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID AND w.DefaultAssembledBinID = b.BinID AND b.Active = 1 ");
				sqlQuery.Append("WHERE w.WarehouseID = [@WarehouseID]");
				sqlQuery.addInt("@WarehouseID", iWarehouseID);

				if (Connection.ExecuteSQLStringWithRs(sqlQuery, out dbRS) == true)
				{
					oAssembledBin.BinID = dbRS.FieldValueInt("BinID");
					oAssembledBin.Bin = dbRS.FieldValueString("Bin");
					oAssembledBin.Description = dbRS.FieldValueString("Description");
					oAssembledBin.StockTypeID = dbRS.FieldValueInt("StockTypeID");
				}

				sqlQuery = null;
				Connection.CloseResults(dbRS);

				if (oAssembledBin.ID == Basic.IDNull)
				{
					//Determine if a bin by the name 'Assembled' already exists but not tied to the warehouse above
					sqlQuery = new SQLString();
					sqlQuery.Append("SELECT Bin FROM ICBins WHERE WarehouseID = [@WarehouseID] AND Bin = [@Bin] ");
					sqlQuery.addID("@WarehouseID", iWarehouseID);
					sqlQuery.addString("@Bin", "Assembled");
					string sExistingBin = Connection.GetSingleDBValueNZString(sqlQuery.getSQLString());
					if (sExistingBin != "")
					{
                        string strWarehouse = Connection.GetSingleDBValueNZString("Warehouse", "ICWarehouses", "WarehouseID = " + iWarehouseID.ToString());
                        throw new InformationalException(Strings.MessageStringGet(ME_NAME, "ABinByTheNameOfXXXAlreadyExistsButIsNotSetpAsTheDefaultAssembledBinOnTheWarehouse", sExistingBin, strWarehouse));
                    }
					sqlQuery = null;

					oAssembledBin.Bin = "Assembled";
					oAssembledBin.Description = "Assembled";
					oAssembledBin.WarehouseID = iWarehouseID;
					oAssembledBin.StockTypeID = 3;
					oAssembledBin.Active = true;
					oAssembledBin.Save();

					SQLStatement sqlUpdate = new SQLStatement();

					sqlUpdate.Reset("ICWarehouses");
					// Reads BinID after Save so the new bin's ID is stored as the warehouse
					// default, which lets the first query find it on later calls.
					sqlUpdate.addInt("DefaultAssembledBinID", oAssembledBin.BinID);
					sqlUpdate.Where.Append("WarehouseID = [@WarehouseID]");
					sqlUpdate.Where.addInt("@WarehouseID", iWarehouseID);
					Connection.ExecuteStatement(sqlUpdate, SQLStatement.StatementType.Update);
					sqlUpdate = null;
				}
			}

			return oAssembledBin;
		}

		#endregion CreateBuild

		#region SAVE

		/// <summary>
		/// Save the Sub-components object 
		/// </summary>
		public void Save()
		{
			// Requires CreateBuild to have run, because _oBuild, and when in stock _oMfg and
			// _oTransfer, are used without null checks. Dirty items are saved first. Then an mfg
			// or transfer is saved only if it has lines, and its ID goes onto the build before the
			// build itself is saved. CommitTrans gets the flag by ref; the finally block rolls
			// back whenever the flag is still set, which covers any exception before the commit.
			bool bMyTransStarted = false;

			try
			{
				Connection.BeginTrans(ME_NAME + ".Save", ref bMyTransStarted);

				for (int lIndex = 0; lIndex < this._col.Count; lIndex++)
				{
					if ((_col[lIndex]).IsDirty == true)
					{
						_col[lIndex].Save();
					}
				}

				//Save the build
				if (_bHostIsInStock == true)
				{
					//Save the mfg
					if (_oMfg.Materials.Count > 0)
					{
						_oBuild.MfgID = _oMfg.Save();
					}
					//Save the transfer
					if (_oTransfer.Details.Count > 0)
					{
						_oBuild.TransferID = _oTransfer.Save();
					}
				}
                _oBuild.NewEquipItemID = NewEquipItemID;
                _oBuild.Save();

                // Must follow the build save, because it needs the saved BuildID and the mfg's
                // material rows.
                UpdateBuildCost(_oBuild.BuildID);

				Connection.CommitTrans(ME_NAME + ".Save", ref bMyTransStarted);
			}
			finally
			{
				if (bMyTransStarted)
				{
					Connection.RollbackTrans(ME_NAME + ".Save", bMyTransStarted);
				}
			}
		}

		/// <summary>
		/// Fills a detail obtained from the build's CreateDetail; the local reference is only used
		/// for filling in fields.
		/// </summary>
		private void CreateBuildDetail(CoSCEquipmentBuild oBuild, int lEquipmentID, int lItemID, int lQuantity, string sSerialNumber, bool bConsumed, int lWarehouseID, int lBinID, int lDestBinID, int lMfgMaterialDetailID, int lTransferDetailID, int iSODetailBinID)
		{
			CoSCEquipmentBuildDetail oBuildDetail = null;

			oBuildDetail = oBuild.CreateDetail();
			oBuildDetail.EquipmentID = lEquipmentID;
			oBuildDetail.ItemID = lItemID;
			oBuildDetail.Quantity = lQuantity;
			oBuildDetail.SerialNumber = sSerialNumber;
			oBuildDetail.Consumed = bConsumed;
			oBuildDetail.WarehouseID = lWarehouseID;
			oBuildDetail.BinID = lBinID;
			oBuildDetail.DestBinID = lDestBinID;
			oBuildDetail.MfgMaterialDetailID = lMfgMaterialDetailID;
			oBuildDetail.TransferDetailID = lTransferDetailID;
			oBuildDetail.SODetailBinID = iSODetailBinID;

			oBuildDetail = null;
		}

		/// <summary>
		/// Does nothing when the host is not in stock. The serial is kept only for serialized
		/// items. An explicit cost is set only for negative quantities, such as returns and
		/// reversals.
		/// </summary>
		private void CreateMfgMaterial(CoSCEquipmentSubComponent oSub, CoICMfg oMfg, CoIC oIC, int lItemID, string strSerialNumber
		                               , double dblQuantity, int lWarehouseID, int lBinID, currency cCost)
		{
			if (!_bHostIsInStock)
			{
				return;
			}

			CoICMfgMaterial oMfgMaterial = null;
			CoICDetailBin oBin = null;

			oMfgMaterial = oMfg.Materials.Create();
			oMfgMaterial.ItemID_Obj = oIC.Items[lItemID];
			oMfgMaterial.ItemID = lItemID;

			if (oMfgMaterial.ItemID_Obj.Serialized == true)
			{
				oMfgMaterial.SerialNumber = strSerialNumber;
			}
			oMfgMaterial.Quantity = dblQuantity;
			if (dblQuantity < 0)
			{
				oMfgMaterial.Cost = cCost;
			}

			oBin = new CoICDetailBin();
			oBin.WarehouseID = lWarehouseID;
			oBin.BinID = lBinID;
			oBin.Quantity = dblQuantity;
			// Populate fills the bin's remaining details, so the material's stock type can be
			// taken from it.
			oBin.Populate();
			oMfgMaterial.StockTypeID = oBin.StockTypeID;
			oMfgMaterial.Bins.Add(oBin);
			oBin = null;

			oMfgMaterial.GLID = oMfgMaterial.ItemID_Obj.InventoryCode.InventoryGLID;
			oMfgMaterial.DeptID = oMfgMaterial.ItemID_Obj.InventoryCode.InventoryDeptID;
			oMfgMaterial.AdjGLID = oMfgMaterial.ItemID_Obj.InventoryCode.AdjGLID;
			oMfgMaterial.AdjDeptID = oMfgMaterial.DeptID;
			// With an asset on the collection, the asset cost and accumulated depreciation removal
			// amounts are used, the latter with its sign flipped; otherwise the inventory removal
			// cost is passed only when the item overrides cost.
			if (AssetID != Basic.IDNull)
			{
				oMfgMaterial.AssetCostOrBasisRemovalCost = oSub.AssetCostOrBasisRemovalCost;
				oMfgMaterial.AssetAccumDeprRemovalCost = -oSub.AssetAccumDeprRemovalCost;
			}
			else
			{
				if (oSub.OverrideCost)
				{
					oMfgMaterial.InventoryRemovalCost = oSub.InventoryRemovalCost;
				}
				oMfgMaterial.OverrideCost = oSub.OverrideCost;
			}
		}

		/// <summary>
		/// Builds one transfer detail from source to destination and adds it to the transfer. It
		/// does nothing when the host is not in stock. The destination stock type is read from
		/// ICBins, and the division is always the main division.
		/// </summary>
		private void CreateTransferItem(CoICTransfer oTransfer, CoIC oIC, int lItemID, string strSerialNumber, int iSerialNumberID
				, double dblChangeQuantity, int lSourceWarehouseID, int lSourceBinID, int lDestWarehouseID, int iDestWarehouseTypeID, int lDestBinID, int iDestBranchID
				, int lHostStockTypeID, int lAssetID, int iSOID, int iSODetailBinID, string sLinkedTransactionNumber, bool bLinkedTransactionTransferredTo, double dblNewAccQuantity)
		{
			if (!_bHostIsInStock)
			{
				return;
			}

			CoICDetailBin oSourceBin = null;
			CoICTransferDetail oTransDetail = null;

			oTransDetail = new CoICTransferDetail();
			oTransDetail.ItemID = lItemID;
			oTransDetail.SerialNumber = strSerialNumber;
			oTransDetail.Quantity = dblChangeQuantity;
			oTransDetail.WarehouseID = lDestWarehouseID;
			oTransDetail.WarehouseTypeID = iDestWarehouseTypeID;
			oTransDetail.BinID = lDestBinID;
			oTransDetail.StockTypeID = Connection.GetSingleDBValueInt("StockTypeID", "ICBins", "BinID = " + lDestBinID.ToString());
			oTransDetail.SourceStockTypeID = lHostStockTypeID;
			oTransDetail.BranchID = iDestBranchID;
            oTransDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
            oTransDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oTransDetail.BranchID, oTransDetail.DivisionID, "ICTransfer");
            oTransDetail.AssetID = lAssetID;
            oTransDetail.SerialNumberID = iSerialNumberID;

			// Sales-order links are copied only when an SO bin is given.
			if (iSODetailBinID != Basic.IDNull)
			{
				oTransDetail.SOID = iSOID;
				oTransDetail.SODetailBinID = iSODetailBinID;
				oTransDetail.LinkedTransactionNumber = sLinkedTransactionNumber;
				oTransDetail.LinkedTransactionTransferredTo = bLinkedTransactionTransferredTo;
			}

			// On a sales order, the destination becomes the linked transaction's new bin when
			// transferring to the host, or when removing and the accessory's quantity
			// (dblNewAccQuantity) is 0.
			if (iSOID != Basic.IDNull)
			{
				if (bLinkedTransactionTransferredTo == true)
				{
					oTransDetail.LinkedTransactionNewBinID = oTransDetail.BinID;
				}
				else
				{
					if (dblNewAccQuantity == 0)
					{
						oTransDetail.LinkedTransactionNewBinID = oTransDetail.BinID;
					}
				}
			}

			oTransDetail.SetGLInfo();
			oSourceBin = new CoICDetailBin();
			oSourceBin.BinID = lSourceBinID;
			oSourceBin.WarehouseID = lSourceWarehouseID;
			oSourceBin.Quantity = dblChangeQuantity;
			oSourceBin.Populate();
			// Replaces the source stock type taken from lHostStockTypeID with the one Populate
			// found for the actual source bin.
			oTransDetail.SourceStockTypeID = oSourceBin.StockTypeID;

			// Cleared so the detail carries only this single source bin.
			oTransDetail.Bins.Clear();
			oTransDetail.Bins.Add(oSourceBin);
			oTransfer.Details.Add(oTransDetail);
		}

		/// <summary>
		/// Copies each mfg material's Amount into the consumed build details of this build that
		/// point at it through MfgMaterialDetailID; attached-accessory details keep their cost
		/// unchanged.
		/// </summary>
		private void UpdateBuildCost(int lBuildID)
		{
			SQLString sqlQuery = null;

			sqlQuery = new SQLString();
			sqlQuery.Append("UPDATE bd SET ");
			sqlQuery.Append("bd.Cost = m.Amount ");
			sqlQuery.Append("FROM SCEquipmentBuildDetails bd ");
			sqlQuery.Append("INNER JOIN SCEquipmentBuilds b ON bd.BuildID = b.BuildID ");
			sqlQuery.Append("INNER JOIN ICMfgMaterials m ON b.MfgID = m.MfgID ");
			sqlQuery.Append("AND bd.MfgMaterialDetailID = m.DetailID ");
			sqlQuery.Append("WHERE bd.Consumed = 1 AND bd.BuildID = [@BuildID] ");
			sqlQuery.addInt("@BuildID", lBuildID);
			Connection.ExecuteSQLString(sqlQuery);

			sqlQuery = null;
		}

		#endregion SAVE

		#region COMPARE

		/// <summary>
		/// Remove all items from this collection
		/// </summary>
		public void Clear()
		{
			// Runs backwards so removing an item does not shift the indexes still to be visited.
			// Each item is cleared before removal. Because it goes through Item, the parent ID
			// must be non-zero whenever items exist.
			for (int i = (Count - 1) ; i >= 0 ; i--)
			{
				Item(i).Clear();
				this._col.Remove(i);
			}
		}

		/// <summary>
		/// Resets the per-subcomponent match state that SetCompareQuantities accumulates, so each
		/// comparison starts from zero.
		/// </summary>
		private void ClearCompareQuantities(CoSCEquipmentSubComponents objSubcomponents)
		{
			for (int i = 0; i < objSubcomponents.Count; i++)
			{
				objSubcomponents.Item(i).MatchedQuantity = 0;
				objSubcomponents.Item(i).SOID = Basic.IDNull;
				objSubcomponents.Item(i).SODetailBinID = Basic.IDNull;
				objSubcomponents.Item(i).SOShippedQuantity = 0;
			}
		}

		/// <summary>
		/// Only non-consumed subcomponents take part. In exact mode the item and a non-empty serial
		/// must both match. Otherwise the item must match and the transaction line must have no
		/// serial. Each match takes the smaller of the whole line quantity in base units and the
		/// subcomponent quantity. A 3-unit line with factor 1 against a 2-unit subcomponent matches
		/// 2 and leaves 1 remaining. The loop continues after a match, so MatchedSubComponentIndex
		/// ends at the last matching subcomponent.
		/// </summary>
		private void SetCompareQuantities(CoSalesItemDetail oTransDetail, string sLinkedTransactionNumber, CoSCEquipmentSubComponents objSubcomponents, bool bExactSerialNumberMatches, ref double dblRemainingQuantity)
		{
			double dblQuantity = 0;

			for (int i = 0; i < objSubcomponents.Count; i++)
			{
				if (objSubcomponents.Item(i).Consumed == false)
				{
					if (bExactSerialNumberMatches == true)
					{
						if (oTransDetail.ItemID == objSubcomponents.Item(i).ChildItemID
								&& oTransDetail.SerialNumber == objSubcomponents.Item(i).SerialNumber
								&& objSubcomponents.Item(i).SerialNumber.Length > 0)
						{
							dblQuantity = Math.Min(oTransDetail.Quantity * oTransDetail.ConvFactor, objSubcomponents.Item(i).Quantity);
							dblRemainingQuantity = dblRemainingQuantity - dblQuantity;
							objSubcomponents.Item(i).MatchedQuantity = objSubcomponents.Item(i).MatchedQuantity + dblQuantity;
							objSubcomponents.Item(i).SOID = oTransDetail.SOID;
							objSubcomponents.Item(i).LinkedTransactionNumber = sLinkedTransactionNumber;

							if (oTransDetail is CoSOFulfillDetail)
							{
								// Fulfillment lines also add their shipped quantity.
								objSubcomponents.Item(i).SOShippedQuantity = objSubcomponents.Item(i).SOShippedQuantity + ((CoSOFulfillDetail)oTransDetail).SOShipped;
							}
							if (oTransDetail.Bins.Count > 0)
							{
								objSubcomponents.Item(i).SODetailBinID = oTransDetail.Bins[0].SODetailBinID;
							}

							oTransDetail.MatchedSubComponentIndex = i;
						}
					}
					else
					{
						if (oTransDetail.ItemID == objSubcomponents.Item(i).ChildItemID
						    && oTransDetail.SerialNumber.Length == 0)
						{
							dblQuantity = Math.Min(oTransDetail.Quantity * oTransDetail.ConvFactor, objSubcomponents.Item(i).Quantity);
							dblRemainingQuantity = dblRemainingQuantity - dblQuantity;
							objSubcomponents.Item(i).MatchedQuantity = objSubcomponents.Item(i).MatchedQuantity + dblQuantity;
							objSubcomponents.Item(i).SOID = oTransDetail.SOID;
							objSubcomponents.Item(i).LinkedTransactionNumber = sLinkedTransactionNumber;

							if (oTransDetail is CoSOFulfillDetail)
							{
								objSubcomponents.Item(i).SOShippedQuantity = objSubcomponents.Item(i).SOShippedQuantity + ((CoSOFulfillDetail)oTransDetail).SOShipped;
							}
							if (oTransDetail.Bins.Count > 0)
							{
								objSubcomponents.Item(i).SODetailBinID = oTransDetail.Bins[0].SODetailBinID;
							}

							oTransDetail.MatchedSubComponentIndex = i;
						}
					}
				}
			}
		}

		/// <summary>
		/// Records, keyed by subcomponent index, how far each non-consumed subcomponent's quantity
		/// differs from what was matched, truncated to int. A quantity of 3 with 2 matched gives 1,
		/// and over-matching gives a negative value.
		/// </summary>
		private void GetCompareQuantityResults(CoSCEquipmentSubComponents objSubcomponents, ref Dictionary<int, int> colMissingFromTransaction)
		{
			for (int i = 0; i < objSubcomponents.Count; i++)
			{
				if (objSubcomponents.Item(i).Consumed == false)
				{
					int iMissingQuantity = (int)(objSubcomponents.Item(i).Quantity - objSubcomponents.Item(i).MatchedQuantity);

					if (iMissingQuantity != 0)
					{
						colMissingFromTransaction.Add(i, iMissingQuantity);
					}
				}
			}
		}

		/// <summary>
		/// Clears all match state, then matches in two passes over the host's child lines, skipping
		/// the host line itself. The first pass handles serialized lines by exact serial; the
		/// second handles what remains by item alone. Both dictionaries are keyed by index,
		/// transaction line index and subcomponent index respectively, and hold the unmatched
		/// quantity.
		/// </summary>
		public bool CompareWithTransactionDetails(int iHostDetailID, CoARInvoiceBase objTrans, string sLinkedTransactionNumber, out Dictionary<int, int> colMissingFromTransaction, out Dictionary<int, int> colMissingFromSubcomponents)
		{
			bool bEquipmentFound = false;
			colMissingFromTransaction = new Dictionary<int, int>();
			colMissingFromSubcomponents = new Dictionary<int, int>();

			for (int i = 0; i < objTrans.BaseDetails.Count; i++)
			{
				((CoSalesItemDetail)objTrans.BaseDetails[i]).MatchedQuantity = 0;
				((CoSalesItemDetail)objTrans.BaseDetails[i]).MatchedSubComponentIndex = Consts.INDEX_INVALID;
			}

			ClearCompareQuantities(this);

			//Look for exact matches, i.e. item and serial must match
			for (int i = 0; i < objTrans.BaseDetails.Count; i++)
			{
CoSalesItemDetail oTransDetail = null;
double dblTransQuantity = 0;
double dblRemainingQuantity = 0;

				oTransDetail = (CoSalesItemDetail)objTrans.BaseDetails[i];
				if (iHostDetailID == oTransDetail.ParentID && iHostDetailID != oTransDetail.SODetailID &&
						oTransDetail.SerialNumber.Length > 0)
				{
					dblTransQuantity = oTransDetail.Quantity * oTransDetail.ConvFactor;
					dblRemainingQuantity = dblTransQuantity;
					SetCompareQuantities(oTransDetail, sLinkedTransactionNumber, this, true, ref dblRemainingQuantity);
					// The amount matched in this pass is the starting quantity minus what
					// SetCompareQuantities left remaining.
					oTransDetail.MatchedQuantity = oTransDetail.MatchedQuantity + (dblTransQuantity - dblRemainingQuantity);
				}
				oTransDetail = null;
			}

			//Look for matches of items that don't have serials, i.e. new equipment
			for (int i = 0; i < objTrans.BaseDetails.Count; i++)
			{
CoSalesItemDetail oTransDetail = null;
double dblRemainingQuantity = 0;
double dblTransQuantity = 0;

				oTransDetail = (CoSalesItemDetail)objTrans.BaseDetails[i];
				// The remainder is in base units: a line of 2 with a conversion factor of 6 and
				// nothing matched yet gives 12.
				dblRemainingQuantity = oTransDetail.Quantity * oTransDetail.ConvFactor - oTransDetail.MatchedQuantity;
				dblTransQuantity = dblRemainingQuantity;
				if (iHostDetailID == oTransDetail.ParentID && iHostDetailID != oTransDetail.SODetailID &&
						dblRemainingQuantity != 0)
				{
					SetCompareQuantities(oTransDetail, sLinkedTransactionNumber, this, false, ref dblRemainingQuantity);
					oTransDetail.MatchedQuantity = oTransDetail.MatchedQuantity + (dblTransQuantity - dblRemainingQuantity);
				}
				oTransDetail = null;
			}

			for (int i = 0; i < objTrans.BaseDetails.Count; i++)
			{
CoSalesItemDetail oTransDetail = null;
int iMissingQuantity = 0;

				oTransDetail = (CoSalesItemDetail)objTrans.BaseDetails[i];
				// Checks every transaction line, not only the host's children, and truncates the
				// gap to int; a line fully matched gives 0 and is left out.
				iMissingQuantity = (int)((oTransDetail.Quantity * oTransDetail.ConvFactor) - oTransDetail.MatchedQuantity);

				if (iMissingQuantity != 0)
				{
					colMissingFromSubcomponents.Add(i, iMissingQuantity);
				}
				oTransDetail = null;
			}

			GetCompareQuantityResults(this, ref colMissingFromTransaction);
			
			return bEquipmentFound;
		}

		#endregion COMPARE

		#endregion DB FUNCTIONS
	}

	#endregion CoSCEquipmentSubComponents
}
