using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Represents a collection of Inventory Codes
	/// </summary>
	public class CoICInventoryCodes
	{
		CoCache _oInventoryCodes;

		/// <summary>
		/// Gets an Inventory Code object from the collection.
		/// </summary>
		/// <param name="iInventoryCodeID">The ID of the Inventory Code to be returned.</param>
		/// <returns>A reference to a Inventory Code object for the specified ID.</returns>
		public CoICInventoryCode GetInventoryCode(int iInventoryCodeID)
		{
			CoICInventoryCode oInventoryCode = null;
			if (_oInventoryCodes == null)
			{
				// Created on first lookup and dropped by ClearCache, so the field is null both
				// before first use and after every clear.
				_oInventoryCodes = new CoCache();
			}
			// Cache keys are the ID as a decimal string, so ID 42 is stored under "42".
			oInventoryCode = (CoICInventoryCode)_oInventoryCodes.ReadValue(iInventoryCodeID.ToString());
			if (oInventoryCode == null)
			{
				oInventoryCode = new CoICInventoryCode();
				// This Load takes a leading argument, passed as null, before the ID.
				oInventoryCode.Load(null, iInventoryCodeID);
				_oInventoryCodes.WriteValue(iInventoryCodeID.ToString(), oInventoryCode);
			}
			return oInventoryCode;
		}


		/// <summary>
		/// Clears the objects held in the collection.
		/// </summary>
		public void ClearCache()
		{
			if (_oInventoryCodes != null)
			{
				_oInventoryCodes.Clear();
				_oInventoryCodes = null;
			}
		}

		/// <summary>
		/// Get the Inventory Codes General Ledger ID.
		/// </summary>
		/// <param name="iInventoryCodeID">The ID of the Inventory Code to get the Inventory GL for.</param>
		/// <returns>The Inventory GL ID of the Inventory Code.</returns>
		public int GetInventoryGLID(int iInventoryCodeID)
		{
			// Goes through the cache, so the first call for an ID also loads the whole Inventory
			// Code.
			return GetInventoryCode(iInventoryCodeID).InventoryGLID;
		}
	}
}
