/*
 * Turns registry-held GL account IDs into account numbers and loads accounts by number. Each
 * number property reads an ID from the registry values under its subkey, then selects the matching
 * AccountNumber from GLAccounts. LoadGlAccount returns the first matching account or an empty
 * model.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

namespace privilix.mivonex.bl.currency
{
	internal class GlAccountManagerDependencies : IGlAccountManagerDependencies
	{
		/// <summary>
		/// Looked up again on every read; nothing is cached.
		/// </summary>
		public string ApGlAccountNumber
		{
			get
			{
				var glaccountid = GetIntFromCoRegValues_Wrapper(REG_SUBKEY_ENUM.APGLID, "APGLID");
				return GetGlAccountNumberFromId_Wrapper(glaccountid);
			}
		}

		public string GainLossGlAccountNumber
		{
			get
			{
				var glaccountid = GetIntFromCoRegValues_Wrapper(REG_SUBKEY_ENUM.GainLossGLID, "GainLossGLID");
				return GetGlAccountNumberFromId_Wrapper(glaccountid);
			}
		}

		private int GetIntFromCoRegValues_Wrapper(REG_SUBKEY_ENUM subkey, string key)
		{
			return Core.GetRegValueEZInt(subkey, key);
		}

		private string GetGlAccountNumberFromId_Wrapper(int id)
		{
			var sql = new SQLString(@"
SELECT AccountNumber
FROM GLAccounts
WHERE AccountID = [@accountid]");

			sql.addInt("@accountid", id);

			return Connection.GetSingleDBValueNZString(sql.getSQLString());
		}

		public GeneralLedgerAccountModel LoadGlAccount(string number)
		{
			// A blank number throws here; GlAccountManager turns that into an empty model.
			if (String.IsNullOrWhiteSpace(number))
				throw new ArgumentException("number must not be empty");

			var sql = new SQLString(@"
            SELECT
                AccountId,
                AccountNumber,
                AccountName
            FROM GLAccounts
            WHERE AccountNumber = [@accountnumber]");

			sql.addString("@accountnumber", number);
			Results results = null;
			try
			{
				// Only the current row is read; when the query returns false an empty model is
				// returned instead.
				if (Connection.ExecuteSQLStringWithRs(sql, out results))
				{
					return new GeneralLedgerAccountModel()
					{
						Id = results.FieldValueInt("AccountId"),
						Number = results.FieldValueString("AccountNumber"),
						Name = results.FieldValueString("AccountName"),
					};
				}
			}
			finally
			{
				// Results are closed on every path, including the early return.
				Connection.CloseResults(results);
			}

			return new GeneralLedgerAccountModel();
		}
	}
}
