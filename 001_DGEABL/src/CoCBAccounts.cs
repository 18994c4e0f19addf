using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;


namespace DG.EA.BL
{
	/// <summary>
	/// A collection of cash book accounts.
	/// </summary>
	[ProgId("CoCBAccounts_NET.CoCBAccounts")]
	public class CoCBAccounts
	{
		#region Class Level Declarations
        private const string ME_NAME = "CoCBAccounts";
		#endregion
		
		#region Methods - Public ***********************************************
		/// <summary>
		/// Returns a new cash book account.
		/// </summary>
		/// <returns>CoCBAccount</returns>
		public CoCBAccount Create()
		{
			return new CoCBAccount();
		}

		/// <summary>
		/// Gets a single account object based on the given AccountID index.
		/// </summary>
		public CoCBAccount this[int i]
		{
			// Each access runs a new query and returns a fresh object. Returns null when no
			// CBAccounts row has this AccountID.
			get
			{
				return getItem(i);
			}
		}

		//Private to collapse two methods of getting the Item
		//into one with just one place to make changes.
		private CoCBAccount getItem(int vntKey)
		{
			// Requires View rights on CBAccounts, checked before the query.
			CoCBAccount objResult = null;
			CoCBAccount objCBAccount = null;
			DG.DB.Results rs = null;
			string strSQL = String.Empty;

			//check rights
			Core.CheckRights("CBAccounts", Core.CO_RIGHTS_ENUM.View);

			//Query for the account
			strSQL = "SELECT * FROM CBAccounts WHERE AccountID = " + vntKey.ToString();
			if ( Connection.GetResults(strSQL, out rs) )
			{				
				//Instantiate a CoCBAccount object, initialize it, and save the results.
				objCBAccount = new CoCBAccount();
				objCBAccount.InitData(rs);
			}

			//Free the ADO object.
			Connection.CloseResults(rs);

			//Clean up
			objResult = objCBAccount;
			objCBAccount = null;
			return objResult;
		}
    
		/// <summary>
		/// Deletes an account object in the database based on the given account object's key (AccountID).
		/// </summary>
		/// <param name="vntKey">AccountID</param>
		public void Delete(int vntKey)
		{
			string strSQL=String.Empty;

			//check rights
			Core.CheckRights("CBAccounts", Core.CO_RIGHTS_ENUM.Delete);	
	
			// Requires Delete rights. Only the CBAccounts row is removed; the GL account and the
			// protection type set by CoCBAccount.Save stay as they are.
			strSQL = "DELETE FROM CBAccounts WHERE AccountID = " + vntKey.ToString();
			Connection.Execute(strSQL);
		}
		#endregion
	}//class
}//namespace
