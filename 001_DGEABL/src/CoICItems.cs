/*
 * Fetches and deletes items by ItemID. The indexer checks read rights, loads one item with its
 * preferred vendor name, model and make into a new CoICItem, and returns null when the query call
 * fails. Delete checks delete rights, removes the item's child rows and then the item row inside
 * one transaction, and deletes the item's attached files after the commit.
 */
using DG.DB;
using DG.DB.Utils;
using Core = DG.DB.Utils.Core;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItems_NET.CoICItems")]
	public class CoICItems
	{
		private const string ME_NAME = "CoICItems";

		public CoICItem Create()
		{
			return new CoICItem();
		}

		/// <summary>
		/// The argument is an ItemID, not a position in any list.
		/// </summary>
		public CoICItem this[int lItemID]
		{
			get
			{
				CoICItem item = null;
				Results rs = null;
				string szSQL = string.Empty;

				Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_READ);

				// The make is reached through the item's model, so an item without a model has
				// neither a model nor a make.
				szSQL = "SELECT i.*, v.VendorName, mak.Make, mod.Model " +
							" FROM ICItems i " +
							" LEFT JOIN APVendors v ON i.PrefVendorID = v.VendorID " +
							" LEFT JOIN ICModels mod ON mod.ModelID = i.ModelID " +
							" LEFT JOIN ICMakes mak ON mak.MakeID = mod.MakeID " +
							" WHERE ItemID = " + lItemID.ToString();

				if (Connection.GetResults(szSQL, out rs))
				{
					item = new CoICItem();
					item.Load(rs);	
				}
				Connection.CloseResults(rs);

				return item;
			}
		}

		public void Delete(int lItemID)
		{
			bool bInTrans = false;
			string szSQL = string.Empty;
			CoSHDBFiles CSHDBF = null;

			try
			{
				Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_DELETE);
				// bInTrans is passed by reference so that the begin and commit calls can update
				// it. The finally block rolls back only while it is still set, which covers any
				// exception thrown before the commit.
				Connection.BeginTrans("CoICItems.Delete", ref bInTrans);

				szSQL = "DELETE FROM ICItemWarehouses " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemVendorMfgNumbers " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemVendors " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemPrices " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemMaterials " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemSubstitutes " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemUnits " + 
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemBinDefaults " +
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				szSQL = "DELETE FROM ICItemRelatedItems " +
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				// The ICItems row goes last, after every table deleted above by its ItemID.
				szSQL = "DELETE FROM ICItems " +
						" WHERE ItemID = " + lItemID.ToString() + "; ";
				Connection.Execute(szSQL);

				Connection.CommitTrans("CoICItems.Delete", ref bInTrans);

				// File removal runs only after the database deletes are committed.
				CSHDBF = new CoSHDBFiles();
				CSHDBF.DeleteAllFiles((int)DG.DB.Utils.Core.FILEPARENTTYPE_ENUM.FILEPARENTTYPE_ICITEM, lItemID);
				CSHDBF.Dispose();
				CSHDBF = null;

			}
        	finally
			{
				if (bInTrans) { Connection.RollbackTrans("CoICItems.Delete", bInTrans); }
			}
		}
	}
}
