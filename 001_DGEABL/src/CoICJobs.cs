using System.Runtime.InteropServices;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Work order creation class
	/// </summary>
	[ProgId("CoICJobs_NET.CoICJobs")]
	public class CoICJobs
	{
		private const string ME_NAME = "CoICJobs";

		#region Functions
		/******************************************************
		 * Create
		 *------------------------------------------------------
		 * Brief Description: Used to return a new record from the src.
		 *
		 *				This function goes along with the CoICJob class
		 *				This is a public class, that is a member of CoICJobs
		 *				This is used to get the work order's property values.
		 *				This function returns a new instance of the CoICJob class
		 *------------------------------------------------------
		 * Parameters:   
		 *	none
		 * Return Values   
		 *	CoICJob
		 ******************************************************/
		public CoICJob Create()
		{
			return new CoICJob();
		}
		#endregion


		/// <summary>
		/// Loads the work order with the given ID
		/// </summary>
		public CoICJob this[int lJobID]
		{
			get 
			{
				CoICJob oJob = null;
				Results oRs = null;

				// Read rights are checked on every access, before the query runs.
				Core.CheckRights("ICJobs", Core.CO_RIGHTS_ENUM.CORIGHTS_ENUM_READ);

				string sSQL = "SELECT * FROM ICJobs WHERE JobID = " + lJobID;
				if (Connection.GetResults(sSQL, out oRs))
				{
					oJob = new CoICJob();
					oJob.Load(oRs);
				}

				Connection.CloseResults(oRs);

				// Null when no job has this ID.
				return oJob;
			}
		}

		/// <summary>
		/// Deletes the work order together with its job contacts
		/// </summary>
		public void Delete(int lJobID)
		{
			bool bStartedTrans = false;
			try
			{
				// Rights are checked before the transaction begins.
				Core.CheckRights("ICJobs", Core.CO_RIGHTS_ENUM.CORIGHTS_ENUM_DELETE);

				Connection.BeginTrans("CoICJobsDelete", ref bStartedTrans);

				// Contacts go first, so no ICJobContacts rows are left referring to the removed
				// job. Both statements run as one batch inside one transaction, so they are kept
				// or undone together. lJobID is an int, so only digits reach the SQL.
				string sSQL = 
					"DELETE FROM ICJobContacts WHERE JobID = " + lJobID + "\r\n" +
					"\r\n" + // just for easier debugging
					"DELETE FROM ICJobs WHERE JobID = " + lJobID;
				Connection.Execute(sSQL);

				Connection.CommitTrans("CoICJobsDelete", ref bStartedTrans);
			}
			finally
			{
				// The rollback runs while bStartedTrans is still true, undoing both deletes
				// together.
				if (bStartedTrans)
				{
					Connection.RollbackTrans("CoICJobsDelete", bStartedTrans);
				}
			}
		
		}
	}
}
