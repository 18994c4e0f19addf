/*
 * Wraps the GL connection and database calls that the gain/loss journal service uses to date and
 * post its journal.
 */
using System;
using DG.DB;
using DG.EA.BL;

namespace privilix.mivonex.bl.currency
{
	internal class GainLossJournalServiceDependencies : IGainLossJournalServiceDependencies
	{
		public void PostJournal(CoGLJournal journal)
		{
			CoConnection.Instance.GL.PostJournal(journal);
		}

		/// <summary>
		/// Returns the balance sheet group flagged as the main one.
		/// </summary>
		public int GetDefaultBalanceSheetGroupId()
		{
			var sql = new SQLString(@"
SELECT
	BalanceSheetGroupID
FROM GLBalanceSheetGroups
WHERE IsMainBalanceSheetGroup = 1");

			return Connection.GetSingleDBValueInt(sql.getSQLString());
		}

		public int GetDatePeriod(DateTime date)
		{
			// Both period helpers combine the GL's current post period with the given date or date
			// period.
			return CoConnection.Instance.GL.MakeDatePeriod(CoConnection.Instance.GL.GetPostPeriod(), date);
		}

		public int GetPostPeriod(int datePeriod)
		{
			return CoConnection.Instance.GL.MakePostPeriod(CoConnection.Instance.GL.GetPostPeriod(), datePeriod);
		}
	}
}
