using DG.Utils;

namespace DG.EA.BL
{		
	/// <summary>
	/// Represents a collection of Expense Codes
	/// </summary>
	public class CoICExpenseCodes
	{
		/// <summary>
		/// Created on first lookup and dropped by ClearCache, so the field is null both before
		/// first use and after every clear.
		/// </summary>
		CoCache _oExpenseCodes;

		/// <summary>
		/// Gets an Expense Code object from the collection.
		/// </summary>
		/// <param name="iExpenseCodeID">The ID of the Expense Code to be returned.</param>
		/// <returns>A reference to a Expense Code object for the specified ID.</returns>
		public CoICExpenseCode GetExpenseCode(int iExpenseCodeID)
		{
			CoICExpenseCode oExpenseCode = null;
			if (_oExpenseCodes == null)
			{
				_oExpenseCodes = new CoCache();
			}
			// Cache keys are the ID as a decimal string, so ID 42 is stored under "42".
			oExpenseCode = (CoICExpenseCode)_oExpenseCodes.ReadValue(iExpenseCodeID.ToString());
			// A miss loads from the database and caches the result, so later calls for the same ID
			// return the same object without another load.
			if (oExpenseCode == null)
			{
				oExpenseCode = new CoICExpenseCode();
				oExpenseCode.Load(iExpenseCodeID);
				_oExpenseCodes.WriteValue(iExpenseCodeID.ToString(), oExpenseCode);
			}
			return oExpenseCode;
		}

		/// <summary>
		/// Clears the objects held in the collection.
		/// </summary>
		public void ClearCache()
		{
			if (_oExpenseCodes != null)
			{
				_oExpenseCodes.Clear();
				_oExpenseCodes = null;
			}
		}

		/// <summary>
		/// Get the Expense Codes General Ledger ID.
		/// </summary>
		/// <param name="iExpenseCodeID">The ID of the Expense Code to get the Expense GL for.</param>
		/// <returns>The Expense GL ID of the Expense Code.</returns>
		public int GetExpenseGLID(int iExpenseCodeID)
		{
			// Goes through the cache, so the first call for an ID also loads the whole Expense
			// Code.
			return GetExpenseCode(iExpenseCodeID).ExpenseGLID;
		}
	}
}
