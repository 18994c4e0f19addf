using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Represents a collection of Service Codes
	/// </summary>
	public class CoICServiceCodes
	{
		CoCache _oServiceCodes;

		/// <summary>
		/// Gets an Service Code object from the collection.
		/// </summary>
		/// <param name="iServiceCodeID">The ID of the Service Code to be returned.</param>
		/// <returns>A reference to a Service Code object for the specified ID.</returns>
		public CoICServiceCode GetServiceCode(int iServiceCodeID)
		{
			CoICServiceCode oServiceCode = null;
			if (_oServiceCodes == null)
			{
				// Created on first lookup and dropped by ClearCache, so the field is null both
				// before first use and after every clear.
				_oServiceCodes = new CoCache();
			}
			// Cache keys are the ID as a decimal string, so ID 42 is stored under "42".
			oServiceCode = (CoICServiceCode)_oServiceCodes.ReadValue(iServiceCodeID.ToString());
			if (oServiceCode == null)
			{
				oServiceCode = new CoICServiceCode();
				oServiceCode.Load(iServiceCodeID);
				_oServiceCodes.WriteValue(iServiceCodeID.ToString(), oServiceCode);
			}
			return oServiceCode;
		}

		/// <summary>
		/// Clears the objects held in the collection.
		/// </summary>
		public void ClearCache()
		{
			if (_oServiceCodes != null)
			{
				_oServiceCodes.Clear();
				_oServiceCodes = null;
			}
		}

		/// <summary>
		/// Get the Service Codes Service Cost Applied GL ID.
		/// </summary>
		/// <param name="iServiceCodeID">The ID of the Service Code to get the Service Cost Applied GL for.</param>
		/// <returns>Always the null ID.</returns>
		public int GetServiceCostAppliedGLID(int iServiceCodeID)
		{
			// Returns the null ID whatever the ID passed, and loads nothing.
			return Basic.IDNull;
		}
	}
}
