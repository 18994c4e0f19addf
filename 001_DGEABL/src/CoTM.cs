/*
 * Writes device-type rows to the TMDeviceTypes table from CoTMDeviceType objects. InsertDeviceType
 * returns the new row's id, UpdateDeviceType overwrites every editable column of one row, and
 * DeleteDeviceType removes one row. Each method first checks the caller's rights for its operation
 * and then runs its SQL inside a transaction. A local flag, passed by ref to BeginTrans and
 * CommitTrans, tells the finally block whether a rollback is still due. CreateDeviceType hands out
 * a blank object to fill in before inserting.
 */
using System;
using System.Data.SqlClient;
using DG.Resources;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTM_NET.CoTM")]
	public class CoTM
	{
		private const string ME_NAME = "CoTM";

		public CoTMDeviceType CreateDeviceType()
		{
			// The new object has empty strings, zero lengths and false flags, so an insert made
			// without setting any fields writes those defaults.
			return new CoTMDeviceType();
		}

		public int InsertDeviceType(CoTMDeviceType dt)
		{
			int lDeviceTypeID = 0;
			bool bTransactionOpen = false;
			string sSQL = string.Empty;

			try
			{
				// Rights are checked before the transaction starts, so a refused check throws
				// while the flag is still false and there is nothing to roll back.
				DG.DB.Utils.Core.CheckRights("TMDeviceTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_INSERT);

				Connection.BeginTrans("CoTM.InsertDeviceType", ref bTransactionOpen);

				sSQL = "INSERT INTO TMDeviceTypes (Description, Address, CheckMaxLength, CheckMaxSubjectLength, CheckMaxMessageLength,";
				sSQL += " MaxSubjectLength, MaxMessageLength, Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
				sSQL = sSQL + DG.DB.Utils.Basic.SQLQuotedString(dt.Description) + ",";
				sSQL = sSQL + DG.DB.Utils.Basic.SQLQuotedString(dt.Address) + ",";
				// True flags are written as -1 and false as 0.
				sSQL = sSQL + (dt.CheckMaxLength ? -1 : 0).ToString() + ",";
				sSQL = sSQL + (dt.CheckMaxSubjectLength ? -1 : 0).ToString() + ",";
				sSQL = sSQL + (dt.CheckMaxMessageLength ? -1 : 0).ToString() + ",";
				sSQL = sSQL + dt.MaxSubjectLength.ToString() + ",";
				sSQL = sSQL + dt.MaxMessageLength.ToString() + ",";
				sSQL = sSQL + (dt.Active ? -1 : 0).ToString() + ",";
				// The current application user goes into both CreatorID and UpdatorID, and
				// getdate() fills both CreateDate and LastUpdate, so a fresh row has the same
				// creation and update stamps.
				sSQL = sSQL + DG.DB.Utils.Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
				sSQL = sSQL + DG.DB.Utils.Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
				sSQL += "getdate(),";
				sSQL += "getdate()); ";
				sSQL += "SELECT CAST(SCOPE_IDENTITY() AS int) AS DeviceTypeID; ";

				// The id is read in the same batch as the insert, before the commit, so it is the
				// id of the row just added; 0 is returned if no row is found.
				Results rs = null;

				if (Connection.GetResults(sSQL, out rs))
				{
					lDeviceTypeID = rs.FieldValueInt("DeviceTypeID");
				}
				// The results are closed whether or not a row came back, and this happens before
				// the commit.
				Connection.CloseResults(rs);

				Connection.CommitTrans("CoTM.InsertDeviceType", ref bTransactionOpen);
			}
			finally
			{
				// The flag is still set here when an exception from the insert or the id read
				// stopped the method before CommitTrans.
				if (bTransactionOpen)
				{
					Connection.RollbackTrans("CoTM.InsertDeviceType", bTransactionOpen);
				}
			}

			return lDeviceTypeID;
		}

		/// <summary>
		/// The row is chosen by lDeviceTypeID, and dt.DeviceTypeID is not read. An id that matches
		/// no row makes the statement change nothing, and the shown code doesn't check a row count.
		/// </summary>
		public void UpdateDeviceType(int lDeviceTypeID, CoTMDeviceType dt)
		{
			bool bTransactionOpen = false;
			string sSQL = string.Empty;

			try
			{
				DG.DB.Utils.Core.CheckRights("TMDeviceTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

				Connection.BeginTrans("CoTMUpdateDeviceType", ref bTransactionOpen);

				sSQL = "UPDATE TMDeviceTypes SET ";
				sSQL = sSQL + " Description = " + DG.DB.Utils.Basic.SQLQuotedString(dt.Description) + ",";
				sSQL = sSQL + " Address = " + DG.DB.Utils.Basic.SQLQuotedString(dt.Address) + ",";
				sSQL = sSQL + " CheckMaxLength = " + (dt.CheckMaxLength ? -1 : 0).ToString() + ",";
				sSQL = sSQL + " CheckMaxSubjectLength = " + (dt.CheckMaxSubjectLength ? -1 : 0).ToString() + ",";
				sSQL = sSQL + " CheckMaxMessageLength = " + (dt.CheckMaxMessageLength ? -1 : 0).ToString() + ",";
				sSQL = sSQL + " MaxSubjectLength = " + dt.MaxSubjectLength.ToString() + ",";
				sSQL = sSQL + " MaxMessageLength = " + dt.MaxMessageLength.ToString() + ",";
				sSQL = sSQL + "Active = " + (dt.Active ? -1 : 0).ToString() + ",";
				sSQL = sSQL + "UpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
				// CreatorID and CreateDate are left as they are; only the updator and the update
				// time change.
				sSQL += "LastUpdate = getdate() ";
				sSQL = sSQL + "WHERE DeviceTypeID = " + lDeviceTypeID.ToString() + "; ";

				Connection.Execute(sSQL);

				Connection.CommitTrans("CoTMUpdateDeviceType", ref bTransactionOpen);
			}
			finally
			{
				if (bTransactionOpen)
				{
					Connection.RollbackTrans("CoTMUpdateDeviceType", bTransactionOpen);
				}
			}
		}

		public void DeleteDeviceType(int lDeviceTypeID)
		{
			bool bTransactionOpen = false;
			string sSQL = string.Empty;

			try
			{
				DG.DB.Utils.Core.CheckRights("TMDeviceTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);

				// The statement is built before the transaction opens, since it needs only the id.
				sSQL = "DELETE FROM TMDeviceTypes WHERE DeviceTypeID = " + lDeviceTypeID.ToString() + "; ";

				Connection.BeginTrans("CoTM.DeleteDeviceType", ref bTransactionOpen);

				Connection.Execute(sSQL);

				Connection.CommitTrans("CoTM.DeleteDeviceType", ref bTransactionOpen);
			}
			finally
			{
				if (bTransactionOpen)
				{
					Connection.RollbackTrans("CoTM.DeleteDeviceType", bTransactionOpen);
				}
			}
		}
	} // class CoTM
}
