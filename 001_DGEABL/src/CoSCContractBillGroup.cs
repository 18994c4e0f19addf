/*
 * Holds one row of SCContractBillGroups and keeps a list filter on SC_CONTRACTSBILL, named after
 * the group with " Billing Group" appended, in step with that row. Save checks insert or update
 * rights first. On insert it takes a new GroupID from the counter. On update it first removes the
 * filter stored under the group's old name. It then adds a filter for the current name and
 * commits, so the row and filter changes happen in one transaction. Delete removes the filter and
 * then the row within a single transaction.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Utils = DG.DB.Utils.Basic;
using DGConsts = DG.Utils.Consts;
using EnvCommon = DG.Environment.Common;
using Conn = DG.DB.Connection;
using Microsoft.VisualBasic;
using Core = DG.DB.Utils.Core;
using DG.Utils;

namespace DG.EA.BL
{
	[ProgId("CoSCContractBillGroup_NET.CoSCContractBillGroup")]
	public class CoSCContractBillGroup : ICoCollectable
	{
		public const string ME_NAME = "CoSCContractBillGroup";

		/*
         * Class Attributes.
         */

		public int GroupID { get; set; }

		public string BillGroup { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		public bool Active { get; set; } = true;

		/// <summary>
		/// When no row is found, the object is reset to IDNull and default values, so a later Save
		/// inserts a new group.
		/// </summary>
		public void Load(int iItemID)
		{
			DG.DB.Results oResults = null;

			string v_sSQL = "SELECT * FROM SCContractBillGroups WHERE GroupID = " + iItemID.ToString();

			if (Conn.GetResults(v_sSQL, out oResults))
			{
				GroupID = oResults.FieldValueInt("GroupID");
				BillGroup = oResults.NZFieldValueString("BillGroup");
				Description = oResults.NZFieldValueString("Description");
				Active = oResults.FieldValueBool("Active");
			}
			else
			{
				GroupID = DG.DB.Utils.Basic.IDNull;
				BillGroup = "";
				Description = "";
				Active = true;
			}
			Conn.CloseResults(oResults);
		}


		public void Save()
		{
			bool bTransactionOurs = false;
			int lReturn = 0;
			DG.DB.SQLStatement sql = null;

			try
			{
				sql = new DG.DB.SQLStatement();

				// save either as update or new record insert?
				if (GroupID == DG.DB.Utils.Basic.IDNull)
				{
					// Rights are checked before the transaction starts, so a refused user causes
					// no database writes.
					Core.CheckRights("SCContractBillGroups", DG.DB.Utils.Core.CO_RIGHTS_ENUM.RIGHT_INSERT);
				}
				else
				{
					Core.CheckRights("SCContractBillGroups", DG.DB.Utils.Core.CO_RIGHTS_ENUM.RIGHT_UPDATE);
				}


				sql.Reset("SCContractBillGroups");

				sql.addString("BillGroup", BillGroup);
				sql.addString("Description", Description);
				sql.addBool("Active", Active);

				sql.addString("UpdatorID", EnvCommon.AppUserName);
				sql.addPreparedString("LastUpdate", "GETDATE()");

				// ------- begin transaction -------
				DG.DB.Connection.BeginTrans("CoSCContractBillGroup.Save", ref bTransactionOurs);

				if (GroupID == DG.DB.Utils.Basic.IDNull)
				{
					// The new GroupID comes from the counter table and is written explicitly into
					// the insert.
					lReturn = Core.GetCounter("SCContractBillGroups", "GroupID");
					sql.addInt("GroupID", lReturn);

					sql.addString("CreatorID", EnvCommon.AppUserName);
					sql.addPreparedString("CreateDate", "GETDATE()");

					Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stInsert);
				}
				else
				{
					// Remove List Filter for Old Group Name before making changes
					string sBillGroupNameMultiple = DG.DB.Connection.GetSingleDBValueString("SELECT MAX(billgroup) FROM SCContractBillGroups WHERE GroupID= " + GroupID.ToString()) + " Billing Group";
					DG.DB.Utils.Core.DeleteListFilter("SC_CONTRACTSBILL", sBillGroupNameMultiple);

					lReturn = GroupID;

					sql.Where.Append("GroupID = [@GroupID]");
					sql.Where.addInt("@GroupID", GroupID);

					Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stUpdate);
				}

				sql = null;

				// Runs on both insert and update, adding a filter named after the current
				// BillGroup, with the name passed through PrepareStringSQL into the filter text.
				DG.DB.Utils.Core.AddListFilter("SC_CONTRACTSBILL", BillGroup + " Billing Group"
					, "WHERE (bg.billgroup LIKE ~" + DG.DB.Utils.Basic.PrepareStringSQL(BillGroup)
					+ "%~)", null, true);

				// ------- commit/rollback transaction -------
				Conn.CommitTrans("CoSCContractBillGroup.Save", ref bTransactionOurs);

				// GroupID is assigned only after the commit, so a failed insert leaves it at
				// IDNull.
				GroupID = lReturn;
			}
			finally
			{
				if (bTransactionOurs)
				{
					Conn.RollbackTrans("CoSCContractBillGroup.Save", bTransactionOurs);
				}
			}
		}

		public void Delete(int iGroupID)
		{
			bool bTransactionOurs = false;

			try
			{
				DG.DB.Connection.BeginTrans("CoSCContractBillGroup.Delete", ref bTransactionOurs);

				// The name has to be read while the row still exists so that its filter can be
				// found and deleted.
				string sBillGroupNameMultiple = DG.DB.Connection.GetSingleDBValueString("SELECT MAX(billgroup) FROM SCContractBillGroups WHERE GroupID= " + iGroupID.ToString()) + " Billing Group";
				DG.DB.Utils.Core.DeleteListFilter("SC_CONTRACTSBILL", sBillGroupNameMultiple);

				string sSQL = "DELETE SCContractBillGroups WHERE GroupID = " + iGroupID.ToString();
				DG.DB.Connection.Execute(sSQL);

				DG.DB.Connection.CommitTrans("CoSCContractBillGroup.Delete", ref bTransactionOurs);
			}
			finally
			{
				if (bTransactionOurs)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractBillGroup.Delete", bTransactionOurs);
				}
			}
		}

	}

}
