using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// The central, entry-level object in book-keeping for expenses.  Contains all 
	/// of the company's cash-book accounts.  
	/// </summary>
	[ProgId("CoCB_NET.CoCB")]
	public class CoCB
	{
		#region Class Level Declarations ********************************************
		private const string ME_NAME = "CoCB";		
		private CoCBAccounts _objCBAccounts;
		#endregion
		
		#region Constructor & Destructor - Public *******************************
		/// <summary>
		/// Destructor.
		/// </summary>
		~CoCB()  
		{ 
		}
		#endregion

		#region Properties - Public *********************************************
		/// <summary>
		/// A collection of all cash-book accounts the company uses.
		/// </summary>
		public CoCBAccounts Accounts
		{
			// Created on first access and reused for the life of this object.
			get
			{
				if(_objCBAccounts == null)
				{
					_objCBAccounts = new CoCBAccounts();
				}
				return _objCBAccounts;
			}
		}
		#endregion

		#region Methods *********************************************************
		/// <summary>
		/// Creates a new cash-book account.
		/// </summary>
		/// <returns>CoCBAccount</returns>
		public CoCBAccount CreateAccount()
		{
			return Accounts.Create();
		}
		
		/// <summary>
		/// Deletes a cash-book account stored in the CBAccounts table.
		/// </summary>
		/// <param name="lngAccountID">AccountID of the account to delete.</param>
		public void DeleteAccount(int lngAccountID)
		{
			Accounts.Delete(lngAccountID);
		}

		/// <summary>
		/// Gets the last check number used for this account.
		/// </summary>
		/// <param name="lngAccountID">GL ID for the check number to retrieve.</param>
		/// <returns>Last check number used.</returns>
		public int GetCheckNumber(int lngAccountID)
		{
			// int.Parse throws if the stored check number is empty or not numeric, and the indexer
			// returns null when no CBAccounts row has this ID.
			return int.Parse(Accounts[lngAccountID].CheckNumber);
		}

		/// <summary>
		/// Sets the last check number for this account.
		/// </summary>
		/// <param name="lngAccountID">GL ID for the check number to set.</param>
		/// <param name="lngCheckNumber">Check number to set.</param>
		public void SetCheckNumber(int lngAccountID, int lngCheckNumber)
		{
			CoCBAccount objAccount = Accounts[lngAccountID];
			objAccount.CheckNumber = lngCheckNumber.ToString();
			objAccount.Save();
		}

		/// <summary>
		/// Returns the cash-book post period object.
		/// </summary>
		/// <returns>CoGLPeriod</returns>
		public CoGLPeriod GetPostPeriod()
		{
			return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.CB);
		}
		

		/// <summary>
		/// Creates a new journal object.
		/// </summary>
		/// <returns>CoCBJournal</returns>
		public CoCBJournal CreateJournal()
		{
			return new CoCBJournal();
		}

		/// <summary>
		/// Posts a journal object to the cash-book and general ledger system.
		/// </summary>
		/// <param name="j">CoCBJournal</param>
		/// <returns>int</returns>
		public int PostJournal(CoCBJournal j)
		{

			//check rights
			switch (j.TransactionTypeID)
			{
				// Rights are checked before validation and posting, so a user without the right
				// fails before any intercompany lookup runs.
				case 37:   //Deposit
					Core.CheckRights("CBDeposits", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 112:   //Cheque
					Core.CheckRights("CBPayments", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 116:   //Withdrawal
					Core.CheckRights("CBWithdrawals", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 114:   //Charge
					Core.CheckRights("CBCharges", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 113:   //Transfer
					Core.CheckRights("CBTransfers", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 35:   //InstantCheque
					Core.CheckRights("CBInstantCheck", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 115:   //Interest
					Core.CheckRights("CBInterest", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
				case 36:   //Receipt
					Core.CheckRights("CBReceipts", Core.CO_RIGHTS_ENUM.Add, string.Empty);
					break;
			}
			

			
			//validate the journal
			j.ValidateForPostingAndCalcAmounts();

			// Validation has already filled in intercompany GLIDs and throws on an unbalanced
			// journal, so posting is reached only for a journal whose lines net to zero.
			return CBLibrary.CB_PostJournal(j);
		}

		/// <summary>
		/// Closes the current cash-book period.
		/// </summary>
		public void ClosePostPeriod()
		{
			CoDBUtilities.GL_ClosePeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.CB);
		}


		/// <summary>
		/// Accepts a list of register IDs and sets the given cleared status on each.
		/// </summary>
		/// <param name="lIDs">CoLongs</param>
		/// <param name="Cleared">string</param>
		public void UpdateRegister(CoLongs lIDs, string Cleared)
		{
			// Any exception here, a failed rights check included, is shown to the user and
			// swallowed. Callers get no signal that the register was not updated.
			try
			{
			
				//check rights
				Core.CheckRights("CBAccounts", Core.CO_RIGHTS_ENUM.Update);	

				CBLibrary.CB_UpdateRegister(lIDs, Cleared);				

			}
			catch (Exception exc)
			{
				ErrMod.DisplayError(exc);
			}
		}


        /// <summary>
        /// checks whether the check number is valid, whether it has been used before.
        /// if it has been used, it must match one of the existing check distributions or returns false.
        /// </summary>
        /// <param name="iGLID"></param>
        /// <param name="strCheckNumber"></param>
        /// <returns></returns>
        public static bool IsCheckNumberUnique(int iGLID, string strCheckNumber)
        {
            // A number counts as used only when its 'CH' rows for this GL account net to a nonzero
            // amount. For example, rows of 250 and -250 sum to 0, so the number is free again, but
            // a single 250 row makes it not unique.
            bool bResult = true;
            // Doubling single quotes keeps a quote inside the number within the SQL string
            // literal. Null is treated as an empty number.
            string sCheckNumber = (strCheckNumber ?? string.Empty).Replace("'", "''");
            if (Connection.GetSingleDBValueNZBool("if exists(SELECT CheckNumber FROM CBRegister WHERE Method = 'CH' AND GLID = " + iGLID.ToString() + " AND CheckNumber = '" + sCheckNumber + "' GROUP BY GLID, CheckNumber HAVING SUM(Amount) <> 0) select CAST(1 AS BIT) else select CAST(0 AS BIT) "))
                bResult = false;
            return bResult;
        }

		#endregion
	}//class
}//namespace
