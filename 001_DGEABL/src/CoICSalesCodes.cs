using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Represents a collection of Sales Codes
	/// </summary>
	public class CoICSalesCodes
	{
		/// <summary>
		/// Created on first lookup and dropped by ClearCache, so the field is null both before
		/// first use and after every clear.
		/// </summary>
		CoCache _oSalesCodes;

		/// <summary>
		/// Gets an Sales Code object from the collection.
		/// </summary>
		/// <param name="iSalesCodeID">The ID of the Sales Code to be returned.</param>
		/// <returns>A reference to a Sales Code object for the specified ID.</returns>
		public CoICSalesCode GetSalesCode(int iSalesCodeID)
		{
			CoICSalesCode oSalesCode = null;
			if (_oSalesCodes == null)
			{
				_oSalesCodes = new CoCache();
			}
			// Cache keys are the ID as a decimal string, so ID 42 is stored under "42".
			oSalesCode = (CoICSalesCode)_oSalesCodes.ReadValue(iSalesCodeID.ToString());
			// A miss loads from the database and caches the result, so later calls for the same ID
			// return the same object without another load.
			if (oSalesCode == null)
			{
				oSalesCode = new CoICSalesCode();
				oSalesCode.Load(iSalesCodeID);
				_oSalesCodes.WriteValue(iSalesCodeID.ToString(), oSalesCode);
			}
			return oSalesCode;
		}

		/// <summary>
		/// Clears the objects held in the collection.
		/// </summary>
		public void ClearCache()
		{
			if (_oSalesCodes != null)
			{
				_oSalesCodes.Clear();
				_oSalesCodes = null;
			}
		}

		/// <summary>
		/// Get the Sales Codes Cost Of Goods Applied GL ID.
		/// </summary>
		/// <param name="iSalesCodeID">The ID of the Sales Code to get the Cost Of Goods Applied GL for.</param>
		/// <returns>The Cost Of Goods Applied GL ID of the Sales Code.</returns>
		public int GetSalesCostAppliedGLID(int iSalesCodeID)
		{
			// Goes through the cache, so the first call for an ID also loads the whole Sales Code.
			return GetSalesCode(iSalesCodeID).CostOfGoodsAppliedGLID;
		}
	}
}
