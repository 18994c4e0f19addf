using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using static DG.DB.Utils.Basic;
using static DG.DB.Utils.Core;
using static DG.Environment.Common;

namespace DG.EA.BL {

	/// <summary>
	/// The CoCMActivities.
	/// </summary>
	[ProgId("CoCMActivities_NET.CoCMActivities")]
	public class CoCMActivities
    {

		private const string ME_NAME = "CoCMActivities";

		/// <summary>
		/// Creates a new activity object.
		/// </summary>
		/// <returns></returns>
		public CoCMActivity Create()
        {
			return new CoCMActivity();
		}

		/// <summary>
		/// Gets the CoCMActivity object with the ID passed in.
		/// </summary>
		/// <param name="lActivityID">The Activity ID.</param>
		public CoCMActivity this[int lActivityID] {
			get {
				CoCMActivity objActivity = null;
				Results? rs = null;
				string strSQL = string.Empty;

				CheckRights("CMActivities" , CO_RIGHTS_ENUM.coRgView);

				// Creator and updator names are looked up in CoUsers. When no user row matches,
				// the raw CreatorID or UpdatorID is returned instead.
				strSQL = "SELECT a.*, EnteredBy = ISNULL(uc.UserName,a.CreatorID), UpdatedBy = ISNULL(uu.UserName,a.UpdatorID) ";
				// FollowUpID and FollowUpDate come from a child activity whose ParentID points
				// here. TOP 1 has no ORDER BY, so with several follow-ups the database picks which
				// child is used.
				strSQL += ", FollowUpID = (SELECT TOP 1 ActivityID FROM CMActivities WHERE ParentID = a.ActivityID) ";
				strSQL += ", FollowUpDate = (SELECT TOP 1 ScheduledDate FROM CMActivities WHERE ParentID = a.ActivityID) ";
				strSQL += " FROM CMActivities a ";
				strSQL += " LEFT JOIN CoUsers uc ON uc.UserID = a.CreatorID ";
				strSQL += " LEFT JOIN CoUsers uu ON uu.UserID = a.UpdatorID ";
				strSQL += " Where a.ActivityID = " + lActivityID;
				// With no matching row the indexer returns null. CloseResults runs whether or not
				// a row came back.
				if (Connection.GetResults(strSQL , out rs)) {
					objActivity = new CoCMActivity();
					objActivity.Load(rs);
				}
				Connection.CloseResults(rs);
				return objActivity;
			}
		}

		/// <summary>
		/// Determines if an Activity is a parent.
		/// </summary>
		/// <param name="iActivityID">The ID of the activity to check.</param>
		/// <returns>True if the activity has at least one follow-up.</returns>
		public bool HasParent(int iActivityID)
        {
			bool blnRet = false;
			SQLString strSQL = new SQLString();
			Results rs = null;

			CheckRights("CMActivities", CO_RIGHTS_ENUM.coRgBrowse);
			// cnt is 1 only when the activity exists and at least one child row has it as
			// ParentID. An unknown ID gives 0.
			strSQL.Append("SELECT cnt = COUNT (*) FROM CMActivities a WHERE ActivityID = " + iActivityID + " AND EXISTS (SELECT 1 FROM CMActivities WHERE ParentID = a.ActivityID)");
			if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                // With no result row, blnRet stays false.
                if (rs.HasMoreRecords())
                {
					int count = rs.FieldValueInt("cnt");
					blnRet = count == 1;
				}
			}
			Connection.CloseResults(rs);
			return blnRet;
		}

		/// <summary>
		/// Deletes the activity record with the ID passed in.
		/// </summary>
		/// <param name="lActivityID">The Activity ID to delete.</param>
		public void Delete(int lActivityID) {
			string strSQL = string.Empty;

			CheckRights("CMActivities" , CO_RIGHTS_ENUM.CO_DELETE);

			// We only delete non parent items
			strSQL = "DELETE a FROM CMActivities a WHERE ActivityID = " + lActivityID + " AND NOT EXISTS (SELECT 1 FROM CMActivities WHERE ParentID = a.ActivityID)";
			// An activity that still has follow-ups is left in place, and the call returns
			// normally without any error.
			Connection.Execute(strSQL);
		}

		/// <summary>
		/// Marks an activity as complete. The user must have update rights to do this.
		/// </summary>
		/// <param name="lngActivityID">The Activity ID.</param>
		/// <param name="blnMarkComplete">Whether we are marking the activity as complete or incomplete.</param>
		public void Complete(int lngActivityID , bool blnMarkComplete) {
			bool blnInTrans = false;
			string strSQL = string.Empty;
			bool blnCurrentlyComplete = false;

			try {
				CheckRights("CMActivities" , CO_RIGHTS_ENUM.coRgUpdate);

				// Only perform the complete operation if we are changing the completed state 
				blnCurrentlyComplete = !Connection.GetSingleDBValueIsNull("CompletedDate" , "CMActivities" , "ActivityID = " + lngActivityID);
				// Returning here, before BeginTrans, means no transaction is opened and UpdatorID
				// and LastUpdate are left unchanged.
				if (blnCurrentlyComplete == blnMarkComplete)
					return;

				Connection.BeginTrans("CoCMActivities.Complete" , ref blnInTrans);

				strSQL = "UPDATE CMActivities SET ";
				// The CASE flips the current state, so it relies on the check above for direction.
				// Completion stores today at midnight: 14:35 on a day becomes 00:00 that day.
				strSQL += "CompletedDate = CASE WHEN CompletedDate IS NULL THEN DATEADD(d,DATEDIFF(d,0,GETDATE()),0) ELSE NULL END,";
				strSQL += "UpdatorID = " + SQLQuotedString(AppUserName) + ",";
				strSQL += "LastUpdate = GETDATE() ";
				strSQL += "WHERE ActivityID = " + lngActivityID;
				Connection.Execute(strSQL);
				
				Connection.CommitTrans("CoCMActivities.Complete" , ref blnInTrans);
			}
			finally {
				// BeginTrans and CommitTrans maintain the flag by ref. If it is still set on the
				// way out, the update is rolled back.
				if ( blnInTrans ) {
					Connection.RollbackTrans("CoCMActivities.Complete" , blnInTrans);
				}
			}
		}
	}
}
