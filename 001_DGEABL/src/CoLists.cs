/*
 * Writes users, groups and templates of the security model to the database. The work of each
 * public method runs inside one transaction, and its finally block rolls back whenever the begun
 * flag is still set on exit. User methods build SQLStatement objects and go through the private
 * helpers, which own the SHAgents link, the CoUserRights rows and the CoUserGroups rows. Group and
 * template methods build SQL text directly. Updates replace everything: they delete every child
 * row keyed by the user, group or template, then insert the current set, and deletes remove child
 * rows before the parent row.
 */
using System;
using System.Collections;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	public class CoLists
	{

		//		#Region "Declarations"
		private const string ME_NAME = "CoLists";
		// #End Region

		// #Region "Agent-UserID"



		private static void CoUpdateAgentUserID(string strUserID, int lAgentID, bool bClear)
		{
			// Builds one UPDATE against SHAgents. The two branches differ in both the value
			// written and the row filter, so lAgentID is ignored when clearing and strUserID picks
			// the rows only when clearing.
			SQLStatement oIns = new SQLStatement();
			oIns.Reset("SHAgents");

			if (bClear)
			{
				// Clearing unlinks every agent row that names this user, not just one, so
				// Co_UpdateUser can drop an old agent link before setting a new one.
				oIns.addPreparedString("UserID", "NULL");
				oIns.Where.Append("UserID=[@UserID]");
				oIns.Where.addString("@UserID", strUserID);
			}
			else
			{
				// Linking writes the trimmed user ID into the single row with this AgentID, while
				// the clear branch matches strUserID exactly as passed.
				oIns.addString("UserID", strUserID.Trim());
				oIns.Where.Append("AgentID=[@AgentID]");
				oIns.Where.addInt("@AgentID", lAgentID);
			}
			Connection.ExecuteStatement(oIns, SQLStatement.StatementType.stUpdate);
			oIns = null;
		}



		/// <summary>
		/// The two-argument form always links and never clears.
		/// </summary>
		private static void CoUpdateAgentUserID(string strUserID, int lAgentID)
		{
			CoUpdateAgentUserID(strUserID, lAgentID, false);
		}

		// #End Region

		// #Region "Permissions"



		private static void CoSaveUserPermissions(string strUserID, CoUser u, SQLStatement.StatementType iType)
		{
			SQLStatement oIns = new SQLStatement();

			// The trimmed ID is used by both the insert loop and the delete filter below.
			strUserID = (strUserID.Trim());

			// stUpdate is rejected, so callers replace permissions with a stDelete call followed
			// by a stAdd call.
			if (iType == SQLStatement.StatementType.stUpdate)
			{
				throw new Exception((32768.ToString() + ", Update not implemented in CoSaveUserPermissions.  System Error., , , "));
			}

			if (iType != SQLStatement.StatementType.stDelete)
			{
				// Any type other than stDelete reaches this loop, one statement per permission,
				// reused through Reset; an empty Permissions list writes nothing, and CreatorID is
				// added only for stAdd.
				for (int c = 0; c < u.Permissions.Count; c++)
				{
					oIns.Reset("CoUserRights");
					oIns.addString("UserID", strUserID);
					oIns.addString("SecuredObjectID", u.Permissions[c].SecuredObjectID);
					oIns.addInt("Rights", u.Permissions[c].Rights);
					oIns.addInt("Denials", u.Permissions[c].Denials);
					oIns.addString("UpdatorID", Common.AppUserName);
					if (iType == SQLStatement.StatementType.stAdd)
					{
						oIns.addString("CreatorID", Common.AppUserName);
					}

					Connection.ExecuteStatement(oIns, iType, false);
				}
				return;
			}

			// The delete path reads nothing from u, which is why Co_DeleteUser can pass null; it
			// removes every CoUserRights row for the user.
			oIns.Reset("CoUserRights");
			oIns.Where.Append("UserID=[@UserID]");
			oIns.Where.addString("@UserID", strUserID);
			Connection.ExecuteStatement(oIns, iType);
		}

		// #End Region

		// #Region "Groups"



		private static void CoSaveUserGroups(string strUserID, CoUser u, SQLStatement.StatementType iType)
		{
			// Defaults bImportingUser to false, so any failed group insert propagates to the
			// caller.
			CoSaveUserGroups(strUserID, u, iType, false);
		}



		private static void CoSaveUserGroups(string strUserID, CoUser u, SQLStatement.StatementType iType, bool bImportingUser)
		{
			SQLStatement oIns = new SQLStatement();

			// The trimmed ID keys both the inserted rows and the delete filter.
			strUserID = strUserID.Trim();

			// As with permissions, stUpdate is refused and replacement is done as delete then add.
			if (iType == SQLStatement.StatementType.stUpdate)
			{
				throw new Exception((32768.ToString() + ", Update not implemented in CoSaveUserGroups.  System Error., , , "));
			}

			if (iType != SQLStatement.StatementType.stDelete)
			{
				for (int c = 0; c < u.Groups.Count; c++)
				{
					oIns.Reset("CoUserGroups");
					oIns.addString("UserID", strUserID);
					// Group IDs are trimmed per row; an empty Groups list writes nothing.
					oIns.addString("GroupID", u.Groups[c].GroupID.Trim());
					oIns.addString("UpdatorID", Common.AppUserName);
					if (iType == SQLStatement.StatementType.stAdd)
					{
						oIns.addString("CreatorID", Common.AppUserName);
					}

					// In import mode a failed insert for one group is swallowed and the loop goes
					// on with the next group, so the user keeps whatever memberships succeeded;
					// otherwise the exception is rethrown and the caller's transaction is rolled
					// back.
					try
					{
						Connection.ExecuteStatement(oIns, iType, false);
					}
					catch (Exception err)
					{
						if (!bImportingUser)
						{
							throw err;
						}
					}
				}
				return;
			}

			// The delete path removes every membership row for the user and ignores u, which may
			// be null.
			oIns.Reset("CoUserGroups");
			oIns.Where.Append("UserID=[@UserID]");
			oIns.Where.addString("@UserID", strUserID);
			Connection.ExecuteStatement(oIns, iType);
		}
		// #End Region

		// #Region "Users"
		public static void Co_InsertUser(CoUser u, bool bIncludeUserGroups)
		{
			// Defaults to a non-import insert, so group insert failures are not swallowed.
			Co_InsertUser(u, bIncludeUserGroups, false);
		}



		public static void Co_InsertUser(CoUser u, bool bIncludeUserGroups, bool bImportingUser)
		{
			// Passed by ref so BeginTrans and CommitTrans can change it; the finally block rolls
			// back only while it is still true.
			bool bTransactionBegun = false;

			// Checked before the transaction opens, so a rights failure leaves nothing to roll
			// back.
			Core.CheckRights("CoUsers", Core.CO_RIGHTS_ENUM.CORIGHTS_ADD);
			try
			{
				Connection.BeginTrans("Co_InsertUser", ref bTransactionBegun);
				// INSERT THE USER
				u.Save(SQLStatement.StatementType.stAdd, bIncludeUserGroups);

				// The agent link is written only when AgentID is not the IDNull marker; unlike
				// Co_UpdateUser, no clearing pass runs first.
				if (u.AgentID != Basic.IDNull)
				{
					// Update the agent record to reflect the insert.
					CoUpdateAgentUserID(u.UserID, u.AgentID);
				}

				// Save the user permissions.
				CoSaveUserPermissions(u.UserID, u, SQLStatement.StatementType.stAdd);

				// Save the user groups.
				if (bIncludeUserGroups)
				{
					// Import mode only reaches group inserts; a failure while saving the user,
					// agent link or permissions still aborts the whole transaction.
					CoSaveUserGroups(u.UserID, u, SQLStatement.StatementType.stAdd, bImportingUser);
				}

				Connection.CommitTrans("Co_InsertUser", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_InsertUser", bTransactionBegun);
				}
			}
		}



		public static void Co_InsertUser(CoUser u)
		{
			// The single-argument form includes group memberships and is not an import.
			Co_InsertUser(u, true);
		}



		public static void Co_UpdateUser(CoUser u)
		{
			bool bTransactionBegun = false;
			string strSQL = String.Empty;

			Core.CheckRights("CoUsers", Core.CO_RIGHTS_ENUM.CORIGHTS_UPDATE);
			try
			{
				Connection.BeginTrans("Co_UpdateUser", ref bTransactionBegun);
				// Update the user record.
				u.Save(SQLStatement.StatementType.stUpdate);

				// Update the agent record.
				CoUpdateAgentUserID(u.UserID, u.AgentID, true);
				// Links are cleared for every agent naming this user before a positive AgentID is
				// relinked, so a user whose AgentID is zero or below ends with no agent at all.
				if (u.AgentID > 0)
				{
					CoUpdateAgentUserID(u.UserID, u.AgentID);
				}

				// Update all the permissions.
				// For this user: Delete all existing permissions, then save all the new ones.
				CoSaveUserPermissions(u.UserID, u, SQLStatement.StatementType.stDelete);
				CoSaveUserPermissions(u.UserID, u, SQLStatement.StatementType.stAdd);

				// Update all the group settings.
				// For this user: Delete all existing groups, then save all the new ones.
				CoSaveUserGroups(u.UserID, u, SQLStatement.StatementType.stDelete);
				// Groups are always rewritten here, unlike Co_InsertUser where bIncludeUserGroups
				// can skip them, and failures are never swallowed because the three-argument
				// helper runs in non-import mode.
				CoSaveUserGroups(u.UserID, u, SQLStatement.StatementType.stAdd);

				Connection.CommitTrans("Co_UpdateUser", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_UpdateUser", bTransactionBegun);
				}
			}
		}

		public static void Co_DeleteUser(string strUserID)
		{
			bool bTransactionBegun = false;

			// The comparison is exact and case-sensitive, and it runs before the rights check and
			// before any transaction.
			if (strUserID == "Admin")
			{
				throw new InformationalException("User 'Admin' cannot be deleted.");
			}

			Core.CheckRights("CoUsers", Core.CO_RIGHTS_ENUM.CORIGHTS_DELETE);
			try
			{
				Connection.BeginTrans("Co_DeleteUser", ref bTransactionBegun);

				// Child rows go first: agent links (the IDNull agent ID is ignored when clearing),
				// then memberships, then permissions, and only then the user record.
				CoUpdateAgentUserID(strUserID, Basic.IDNull, true);
				CoSaveUserGroups(strUserID, null, SQLStatement.StatementType.stDelete);
				CoSaveUserPermissions(strUserID, null, SQLStatement.StatementType.stDelete);

				// A CoUser with only UserID set is handed to Save for the delete.
				CoUser user = new CoUser();
				user.UserID = strUserID;
				user.Save(SQLStatement.StatementType.stDelete);

				Connection.CommitTrans("Co_DeleteUser", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_DeleteUser", bTransactionBegun);
				}
			}
		}
		// #End Region


		// #Region "Groups"
		public static void Co_InsertGroup(string strGroupID, CoGroup g, bool bIncludeUserGroups)
		{
			bool bTransactionBegun = false;
			string strSQL = string.Empty;

			try
			{
				Connection.BeginTrans("Co_InsertGroup", ref bTransactionBegun);
				// Every value is spliced into the SQL text through Basic.SQLQuotedString; the
				// group ID is trimmed at each use, but Description is written as given.
				strSQL = "INSERT INTO CoGroups (GroupID, Description, Active, CreatorID, UpdatorID) VALUES (";
				strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
				strSQL = (strSQL + (Basic.SQLQuotedString(g.Description) + ","));
				// Active is stored as -1 for true and 0 for false; the same encoding is used for
				// groups and templates in both insert and update.
				strSQL = (strSQL + ((g.Active ? -1 : 0).ToString() + ","));
				strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
				strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
				Connection.Execute(strSQL);

				for (int c = 0; c < g.Permissions.Count; c++)
				{
					strSQL = "INSERT INTO CoGroupRights (GroupID, SecuredObjectID, Rights, CreatorID, UpdatorID) VALUES (";
					strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(g.Permissions[c].SecuredObjectID) + ","));
					// Rights is written as a bare number, unquoted.
					strSQL = (strSQL + (g.Permissions[c].Rights.ToString() + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
					Connection.Execute(strSQL);
				}

				if (bIncludeUserGroups)
				{
					// Each user ID in g.Users is trimmed and becomes one CoUserGroups row, the
					// same table the user helpers fill from the user side.
					for (int c = 0; c < g.Users.Count; c++)
					{
						strSQL = "INSERT INTO CoUserGroups (UserID, GroupID, CreatorID, UpdatorID) VALUES (";
						strSQL = (strSQL + (Basic.SQLQuotedString(g.Users[c].Trim()) + ","));
						strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
						strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
						strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
						Connection.Execute(strSQL);
					}
				}

				// Now save the RIGHTS to the groups.
				foreach (SortedList values in g.DialogRights.Values)
				{
					// The low 16 bits of each right are paired in turn with each of bits 16 to 63,
					// and one flag row is written per pairing whose bits are all set in right.
					// Because the low bits come from right itself, the test reduces to whether
					// that high bit is set. Example: right 0x30005 gives low value 5, 0x10005 and
					// 0x20005 pass, 0x40005 fails, so flags 65541 and 131077 are inserted.
					foreach (ulong right in values.Values)
					{
						long lNewRights;
						int lValue = Convert.ToInt32(right & ((ulong) 0xffff));
						long resourceInCategory = 0x10000;
						for (int c = 1; c <= 48; c++)
						{
							// On the 48th pass the bit is bit 63, so lNewRights is negative and is
							// stored as a negative number string.
							lNewRights = resourceInCategory + lValue;
							if (lNewRights == (lNewRights & ((long) right)))
							{
								strSQL = "INSERT INTO CoUserGroupsSecurityResourceRights (GroupID, ResourceRightsFlag) VALUES (";
								strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
								strSQL = (strSQL + (Basic.SQLQuotedString(lNewRights.ToString()) + ")"));
								Connection.Execute(strSQL);
							}
							resourceInCategory = (resourceInCategory << 1);
						}
					}
				}

				Connection.CommitTrans("Co_InsertGroup", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_InsertGroup", bTransactionBegun);
				}
			}
		}



		public static void Co_InsertGroup(string strGroupID, CoGroup g)
		{
			Co_InsertGroup(strGroupID, g, true);
		}



		public static void Co_UpdateGroup(string strGroupID, CoGroup g)
		{
			bool bTransactionBegun = false;
			string strSQL = string.Empty;

			try
			{
				Connection.BeginTrans("Co_UpdateGroup", ref bTransactionBegun);
				// Overwrites Description, Active and UpdatorID; LastUpdate comes from the server's
				// getdate(), not the client clock.
				strSQL = "UPDATE CoGroups SET ";
				strSQL = (strSQL + ("Description = " + Basic.SQLQuotedString(g.Description) + ","));
				strSQL = (strSQL + ("Active = " + (g.Active ? -1 : 0).ToString() + ","));
				strSQL = (strSQL + ("UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ","));
				strSQL = (strSQL + ("LastUpdate = " + "getdate() "));
				strSQL = (strSQL + ("WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim())));
				Connection.Execute(strSQL);

				// Remove the old rights
				strSQL = ("DELETE FROM CoGroupRights WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				// Rights, memberships and resource-right flags are each replaced by deleting every
				// row for the group and inserting the current set.
				Connection.Execute(strSQL);

				for (int c = 0; c < g.Permissions.Count; c++)
				{
					strSQL = "INSERT INTO CoGroupRights (GroupID, SecuredObjectID, Rights, CreatorID, UpdatorID) VALUES (";
					strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(g.Permissions[c].SecuredObjectID) + ","));
					strSQL = (strSQL + (g.Permissions[c].Rights.ToString() + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
					Connection.Execute(strSQL);
				}

				// Remove the old user groups
				strSQL = ("DELETE FROM CoUserGroups WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				Connection.Execute(strSQL);

				// Unlike Co_InsertGroup, memberships are always rewritten from g.Users, so an
				// empty list leaves the group with no users.
				for (int c = 0; c < g.Users.Count; c++)
				{
					strSQL = "INSERT INTO CoUserGroups (UserID, GroupID, CreatorID, UpdatorID) VALUES (";
					strSQL = (strSQL + (Basic.SQLQuotedString(g.Users[c].Trim()) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
					Connection.Execute(strSQL);
				}

				// Now save the RIGHTS to the groups.
				// Remove all the old rights
				strSQL = ("DELETE FROM CoUserGroupsSecurityResourceRights WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				Connection.Execute(strSQL);

				// Uses the same bit expansion as Co_InsertGroup, so both loops must produce the
				// same flag values for the stored rows to match.
				foreach (SortedList values in g.DialogRights.Values)
				{
					foreach (ulong right in values.Values)
					{
						long lNewRights;
						int lValue = Convert.ToInt32(right & ((ulong) 0xffff));
						long resourceInCategory = 0x10000;
						for (int c = 1; c <= 48; c++)
						{
							lNewRights = resourceInCategory + lValue;
							if (lNewRights == (lNewRights & ((long) right)))
							{
								strSQL = "INSERT INTO CoUserGroupsSecurityResourceRights (GroupID, ResourceRightsFlag) VALUES (";
								strSQL = (strSQL + (Basic.SQLQuotedString(strGroupID.Trim()) + ","));
								strSQL = (strSQL + (Basic.SQLQuotedString(lNewRights.ToString()) + ")"));
								Connection.Execute(strSQL);
							}
							resourceInCategory = (resourceInCategory << 1);
						}
					}
				}

				Connection.CommitTrans("Co_UpdateGroup", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_UpdateGroup", bTransactionBegun);
				}
			}
		}



		public static void Co_DeleteGroup(string strGroupID)
		{
			bool bTransactionBegun = false;
			string strSQL = string.Empty;

			try
			{
				// Deletes resource-right flags, then memberships, then rights, and the CoGroups
				// row last.
				Connection.BeginTrans("Co_DeleteGroup", ref bTransactionBegun);
				strSQL = ("DELETE FROM CoUserGroupsSecurityResourceRights WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				Connection.Execute(strSQL);

				strSQL = ("DELETE FROM CoUserGroups WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				Connection.Execute(strSQL);

				strSQL = ("DELETE FROM CoGroupRights WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				Connection.Execute(strSQL);

				strSQL = ("DELETE FROM CoGroups WHERE GroupID = " + Basic.SQLQuotedString(strGroupID.Trim()));
				Connection.Execute(strSQL);

				Connection.CommitTrans("Co_DeleteGroup", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_DeleteGroup", bTransactionBegun);
				}
			}
		}
		// #End Region


		// #Region "Templates"
		public static void Co_InsertTemplate(string strTemplateName, CoTemplate t)
		{
			bool bTransactionBegun = false;
			string strSQL = string.Empty;

			try
			{
				Connection.BeginTrans("Co_InsertTemplate", ref bTransactionBegun);
				// The CoSystem.. prefix addresses the table in the CoSystem database under the
				// default schema, and every template inserted here is marked UserDefined = 1.
				strSQL = "INSERT INTO CoSystem..CoTemplates (TemplateName, UserDefined, Description, Active, CreatorID, UpdatorID) VALUES (";
				strSQL = (strSQL + (Basic.SQLQuotedString(strTemplateName.Trim()) + ","));
				strSQL = (strSQL + ("1,"));
				strSQL = (strSQL + (Basic.SQLQuotedString(t.Description) + ","));
				strSQL = (strSQL + ((t.Active ? -1 : 0).ToString() + ","));
				strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
				strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
				Connection.Execute(strSQL);

				for (int c = 0; c < t.Permissions.Count; c++)
				{
					strSQL = "INSERT INTO CoSystem..CoTemplateRights (TemplateName, SecuredObjectID, Rights, CreatorID, UpdatorID) VALUES (";
					strSQL = (strSQL + (Basic.SQLQuotedString(strTemplateName.Trim()) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(t.Permissions[c].SecuredObjectID) + ","));
					strSQL = (strSQL + (t.Permissions[c].Rights.ToString() + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
					Connection.Execute(strSQL);
				}

				Connection.CommitTrans("Co_InsertTemplate", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_InsertTemplate", bTransactionBegun);
				}
			}
		}



		public static void Co_UpdateTemplate(string strTemplateName, CoTemplate t)
		{
			bool bTransactionBegun = false;
			string strSQL = string.Empty;

			try
			{
				Connection.BeginTrans("Co_UpdateTemplate", ref bTransactionBegun);
				// Only Description, Active, UpdatorID and LastUpdate change; UserDefined and
				// CreatorID keep their stored values, and the rights are then fully replaced.
				strSQL = "UPDATE CoSystem..CoTemplates SET ";
				strSQL = (strSQL + ("Description = " + Basic.SQLQuotedString(t.Description) + ","));
				strSQL = (strSQL + ("Active = " + (t.Active ? -1 : 0).ToString() + ","));
				strSQL = (strSQL + ("UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ","));
				strSQL = (strSQL + ("LastUpdate = " + "getdate() "));
				strSQL = (strSQL + ("WHERE TemplateName = " + Basic.SQLQuotedString(strTemplateName.Trim())));
				Connection.Execute(strSQL);

				strSQL = ("DELETE FROM CoSystem..CoTemplateRights WHERE TemplateName = " + Basic.SQLQuotedString(strTemplateName.Trim()));
				Connection.Execute(strSQL);

				for (int c = 0; c < t.Permissions.Count; c++)
				{
					strSQL = "INSERT INTO CoSystem..CoTemplateRights (TemplateName, SecuredObjectID, Rights, CreatorID, UpdatorID) VALUES (";
					strSQL = (strSQL + (Basic.SQLQuotedString(strTemplateName.Trim()) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(t.Permissions[c].SecuredObjectID) + ","));
					strSQL = (strSQL + (t.Permissions[c].Rights.ToString() + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ","));
					strSQL = (strSQL + (Basic.SQLQuotedString(Common.AppUserName) + ")"));
					Connection.Execute(strSQL);
				}

				Connection.CommitTrans("Co_UpdateTemplate", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_UpdateTemplate", bTransactionBegun);
				}
			}
		}



		public static void Co_DeleteTemplate(string strTemplateName)
		{
			bool bTransactionBegun = false;
			string strSQL = string.Empty;

			try
			{
				Connection.BeginTrans("Co_DeleteTemplate", ref bTransactionBegun);
				// Rights rows are removed before the template row.
				strSQL = ("DELETE FROM CoSystem..CoTemplateRights WHERE TemplateName = " + Basic.SQLQuotedString(strTemplateName.Trim()));
				Connection.Execute(strSQL);

				strSQL = ("DELETE FROM CoSystem..CoTemplates WHERE TemplateName = " + Basic.SQLQuotedString(strTemplateName.Trim()));
				Connection.Execute(strSQL);

				Connection.CommitTrans("Co_DeleteTemplate", ref bTransactionBegun);
			}
			finally
			{
				if (bTransactionBegun)
				{
					Connection.RollbackTrans("Co_DeleteTemplate", bTransactionBegun);
				}
			}
		}
		// #End Region
	}
}
