/*
 * Holds one user account, loads it with its agent link, rights and group memberships from the
 * current or another database, writes it back, and checks and stages password changes. Load and
 * LoadForeign both go through LoadInternal. LoadInternal reads the CoUsers row and then three
 * related tables, closing each result set before the next query reuses the same variable.
 * PasswordSetAndValidate and PasswordChangeAndValidate both run PasswordValidate, then keep the
 * new password in a field until Save hands it to the protected-data store with the row.
 * UpdatePasswordAge restarts the expiry clock directly in the database.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Resources;
using DG.Exceptions;

namespace DG.EA.BL
{
    using DG.Environment;
    public class CoUser
    {

        #region Named Constants

        private const string ME_NAME = "CoUser";

        #endregion

        #region private instance variables

        /// <summary>
        /// Set only by PasswordSetAndValidate; while it is null, Save passes nothing to the
        /// protected-data store.
        /// </summary>
        private DG.DB.Utils.DGProtectedDataValue _Password;
        /// <summary>
        /// Backing value for PasswordAgeLimitDays; 0 means no age limit, which pairs with the
        /// DateNull expiry that PasswordAgeLimitDaysSet assigns for values of zero or less.
        /// </summary>
        private int _iPasswordAgeLimitDays = 0;

        #endregion

        #region public properties

        public string UserID { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public DateTime PasswordExpirationDate { get { return _dtPasswordExpirationDate; } }
        /// <summary>
        /// Starts as Basic.DateNull, meaning no expiry, and is changed only by
        /// PasswordAgeLimitDaysSet and LoadInternal.
        /// </summary>
        private DateTime _dtPasswordExpirationDate = Basic.DateNull;
        public bool RequireStrongPassword { get; set; } = true;
        public int PasswordAgeLimitDays
        {
            get
            {
                return _iPasswordAgeLimitDays;
            }
            set
            {
                // The expiry date is recomputed only when the value actually changes, so assigning
                // the current limit again keeps the existing date.
                PasswordAgeLimitDaysSet(value, (_iPasswordAgeLimitDays != value));
            }
        }

        /// <summary>
        /// Stores the limit and, when bResetDate is true, restarts the expiry from the current
        /// time: 30 gives now plus 30 days, while 0 or a negative number clears the date to
        /// Basic.DateNull. With bResetDate false only the limit changes.
        /// </summary>
        public void PasswordAgeLimitDaysSet(int iDays, bool bResetDate)
        {
            _iPasswordAgeLimitDays = iDays;
            if (bResetDate)
            {
                if (iDays > 0)
                {
                    _dtPasswordExpirationDate = DateTime.Now.AddDays(iDays);
                }
                else
                {
                    _dtPasswordExpirationDate = Basic.DateNull;
                }
            }
        }

        public bool RequireLoginPasswordChange { get; set; } = false;
        public bool Active { get; set; } = false;
        public int AgentID { get; set; } = -1;
        public CoPermissions Permissions { get; set; } = new CoPermissions();
        public CoGroupTypes Groups { get; set; } = new CoGroupTypes();

        #endregion

        public void LoadForeign(string strUserID, string strDBName)
        {
            // The name is prepared because it is concatenated straight into the SQL text below.
            strDBName = Basic.PrepareStringSQL(strDBName);
            var bCheckForRequireLoginPasswordChange  = false;
            // Asks the other database's catalog whether its CoUsers table has a
            // RequireLoginPasswordChange column; if not, LoadInternal skips all four password
            // restriction columns and uses fixed defaults.
            bCheckForRequireLoginPasswordChange = Connection.GetSingleDBValueBool("\r\nIF EXISTS (\r\n\tSELECT c.Name\r\n\tFROM " + strDBName + "..SysColumns c\r\n\tINNER JOIN " + strDBName + "..SysObjects o ON c.ID = o.ID\r\n\tWHERE c.Name = 'RequireLoginPasswordChange' AND o.Name = 'CoUsers')\r\nSELECT CAST(1 AS BIT)\r\nELSE\r\nSELECT CAST(0 AS BIT)");
            // The two dots turn the database name into a prefix for table names, so Other becomes
            // Other..CoUsers.
            LoadInternal(strUserID, strDBName + "..", bCheckForRequireLoginPasswordChange);
        }

        public void Load(string strUserID)
        {
            // An empty prefix makes every query read tables of the current database.
            LoadInternal(strUserID, "");
        }

        private void LoadInternal(string strUserID, string sDBSpec)
        {
            LoadInternal(strUserID, sDBSpec, true);
        }

        /// <summary>
        /// Fills this object from the CoUsers row and then from SHAgents, CoUserRights and
        /// CoUserGroups, with each table name prefixed by sDBSpec. Permissions and groups are added
        /// to the existing collections without clearing them first.
        /// </summary>
        private void LoadInternal(string strUserID, string sDBSpec, bool GetPasswordRestrictions)
        {
            CoPermission objPermission = null;
            CoGroupType objGroup = null;
            Results rsUser = null;

            DB.SQLString sSQLString = new DB.SQLString();
            sSQLString.Append("SELECT UserID, UserName, Active ");

            if (GetPasswordRestrictions)
            {
                sSQLString.Append(", RequireStrongPassword, RequireLoginPasswordChange, PasswordAgeLimitDays, PasswordExpirationDate ");
            }

            // [@DBSpec] is replaced by the prefix as given, while [@UserID] is bound as a string
            // after trimming.
            sSQLString.Append("\r\nFROM [@DBSpec]CoUsers \r\nWHERE UserID = [@UserID]");
            sSQLString.addString("@UserID", strUserID.Trim());
            sSQLString.addPreparedString("@DBSpec", sDBSpec);

            if (Connection.ExecuteSQLStringWithRs(sSQLString, out rsUser))
            {
                // Stores the ID as passed, untrimmed, even though the lookup used the trimmed
                // value.
                UserID = strUserID;
                UserName = rsUser.FieldValueString("UserName");

                if (GetPasswordRestrictions)
                {
                    RequireStrongPassword = rsUser.NZFieldValueBool("RequireStrongPassword");
                    RequireLoginPasswordChange = rsUser.NZFieldValueBool("RequireLoginPasswordChange");
                    // Going through the property can compute a fresh expiry date when the limit
                    // differs from the current one. The stored date is therefore assigned on the
                    // next line, to override it.
                    PasswordAgeLimitDays = rsUser.NZFieldValueInt("PasswordAgeLimitDays");
                    _dtPasswordExpirationDate = rsUser.NZFieldValueDateTime("PasswordExpirationDate");
                }
                else
                {
                    // Without the restriction columns the user gets no strong password
                    // requirement, no forced change and no age limit.
                    RequireStrongPassword =  false;
                    RequireLoginPasswordChange = false;
                    PasswordAgeLimitDays = 0;
                    _dtPasswordExpirationDate = Basic.DateNull;
                }

                Active = rsUser.FieldValueBool("Active");
            }
            else
            {
                // A missing user stops the load before agent, rights or groups are read.
                throw new InformationalException("User " + DB.Utils.Basic.SQLQuotedString(strUserID) + " does not exist");
            }

            // Each result set is closed before rsUser is reused for the next query.
            Connection.CloseResults(rsUser);

            //Get the AgentID:
            if (Connection.GetResults("SELECT AgentID FROM " + sDBSpec + "SHAgents WHERE UserID = " + DB.Utils.Basic.SQLQuotedString(strUserID), out rsUser))
            {
                AgentID = rsUser.FieldValueInt("AgentID");
            }
            else
            {
                // -1 marks a user with no SHAgents row, the same value the property starts with.
                AgentID = -1;
            }

            Connection.CloseResults(rsUser);

            //Get the permissions for this user
            if (Connection.GetResults("SELECT SecuredObjectID, Rights, Denials FROM " + sDBSpec + "CoUserRights WHERE UserID = " + DB.Utils.Basic.SQLQuotedString(strUserID), out rsUser))
            {
                while (rsUser.HasMoreRecords() == true)
                {
                    objPermission = new CoPermission();
                    objPermission.SecuredObjectID = rsUser.FieldValueString("SecuredObjectID");
                    objPermission.Rights = rsUser.FieldValueForceInt("Rights");
                    objPermission.Denials = rsUser.FieldValueForceInt("Denials");
                    Permissions.Add(objPermission);

                    rsUser.MoveNext();
                }
            }

            Connection.CloseResults(rsUser);

            //Get the groups this User is in:
            if (Connection.GetResults("SELECT GroupID FROM " + sDBSpec + "CoUserGroups WHERE UserID = " + DB.Utils.Basic.SQLQuotedString(strUserID), out rsUser))
            {
                while (rsUser.HasMoreRecords() == true)
                {
                    objGroup = new CoGroupType();
                    objGroup.GroupID = rsUser.FieldValueString("GroupID").Trim();
                    // Every group read here is tagged with type U.
                    objGroup.GroupType = "U";
                    Groups.Add(objGroup);

                    rsUser.MoveNext();
                }
            }

            Connection.CloseResults(rsUser);
        }

        /// <summary>
        /// Builds one statement on CoUsers. A delete carries only the UserID condition. Insert and
        /// update set the profile, the password restriction columns and the updator stamp. Only an
        /// insert also sets UserID, the creator stamp, an empty Password and EncType -1.
        /// </summary>
        public void Save(SQLStatement.StatementType iType, bool bIncludeUserGroups)
        {
            SQLStatement sqlUser = new SQLStatement();

            sqlUser.Reset("CoUsers");
            if (iType != DG.DB.SQLStatement.StatementType.stDelete)
            {
                if (iType == DG.DB.SQLStatement.StatementType.stInsert)
                {
                    sqlUser.addString("UserID", UserID);
                }
                
                sqlUser.addString("UserName", UserName);
                if (_Password != null)
                {
                    // A password staged by PasswordSetAndValidate is handed to the protected-data
                    // store here, before the CoUsers statement executes.
                    DB.Utils.DGProtectedData.Instance.Set(_Password);
                }
                sqlUser.addBool("RequireStrongPassword", RequireStrongPassword);
                sqlUser.addBool("RequireLoginPasswordChange", RequireLoginPasswordChange);
                sqlUser.addZNInt("PasswordAgeLimitDays", PasswordAgeLimitDays);
                sqlUser.addZNDateTime("PasswordExpirationDate", PasswordExpirationDate);
                sqlUser.addBool("Active", Active);
                sqlUser.addString("UpdatorID", Common.AppUserName);
                // Added as prepared text so the server's own clock fills the column.
                sqlUser.addPreparedString("LastUpdate", "GETDATE()");

                if (iType == DG.DB.SQLStatement.StatementType.stInsert)
                {
                    sqlUser.addString("CreatorID", Common.AppUserName);
                    sqlUser.addPreparedString("CreateDate", "GETDATE()");
                    sqlUser.addString("Password", "");
                    sqlUser.addInt("EncType", -1);
                }
            }
            // Update and delete both target the row by trimmed UserID; an insert needs no
            // condition.
            if (iType != DG.DB.SQLStatement.StatementType.stInsert)
            {
                sqlUser.Where.Append("UserID=[@UserID]");
                sqlUser.Where.addString("@UserID", UserID.Trim());
            }

            Connection.ExecuteStatement(sqlUser, iType, false);

            sqlUser = null;
        }

        public void Save(SQLStatement.StatementType iType)
        {
            Save(iType, true);
        }

        /// <summary>
        /// Works only on the database row. It clears the forced-change flag and sets the expiry
        /// from the stored limit: a limit of 60 gives the server time plus 60 days, and a null or
        /// zero limit gives NULL. The in-memory fields of this object stay as they were.
        /// </summary>
        public void UpdatePasswordAge()
        {
            SQLString objSQLString = new SQLString();
            objSQLString.Append("\r\nUPDATE CoUsers SET \r\nRequireLoginPasswordChange = 0,\r\nPasswordExpirationDate=(CASE WHEN ISNULL(PasswordAgeLimitDays,0) > 0 THEN DATEADD(d, PasswordAgeLimitDays, GETDATE()) ELSE NULL END)\r\nWHERE UserID=[@UserID]");
            objSQLString.addString("@UserID", UserID);
            Connection.ExecuteSQLString(objSQLString);
        }

        public bool PasswordComplexityCheckRequired
        {
            get
            {
                // True when either the user's own flag or the system-wide setting asks for strong
                // passwords.
                return RequireStrongPassword || Core.SystemRequiresStrongPassword;
            }
        }

        /// <summary>
        /// The checks run in order: the old password must match the stored one, and the new one
        /// must not match it. Only then is the new password validated and staged, and nothing is
        /// written until Save runs.
        /// </summary>
        public void PasswordChangeAndValidate(string sOldPassword, string sNewPassword)
        {
            var objCurrentPassword = DGProtectedData.Instance.Get(DGProtectedDataValue.enmCategory.CoUserPassword, UserID);
            var objRequestContext = DGProtectedData.ParseContext(Common.ExecutingAppName);
            if (!DGProtectedData.Instance.TestValue(objRequestContext, UserID, objCurrentPassword, sOldPassword))
            {
                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "CurrentPasswordDoesNotValidate"));
            }

            if (DGProtectedData.Instance.TestValue(objRequestContext ,UserID, objCurrentPassword, sNewPassword))
            {
                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheNewPasswordMustBeDifferentFromTheCurrentPassword"));
            }

            PasswordSetAndValidate(sNewPassword);
        }

        public void PasswordSetAndValidate(string sNewPassword)
        {
            // Validation runs first, so an invalid password never replaces one that is already
            // staged.
            PasswordValidate(sNewPassword);

            _Password = new DGProtectedDataValue(
                DGProtectedDataValue.enmCategory.CoUserPassword
                , UserID
                , DGProtectedData.enPreferredOneWayEncType
                , sNewPassword
            );
        }

        /// <summary>
        /// Spaces are rejected for every user; the PasswordUtils.ValidatePwd rules apply only when
        /// PasswordComplexityCheckRequired is true.
        /// </summary>
        public void PasswordValidate(string sNewPassword)
        {
            if (sNewPassword.Contains(" "))
            {
                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "PasswordCannotContainSpaces"));
            }

            if (PasswordComplexityCheckRequired && !PasswordUtils.ValidatePwd(sNewPassword))
            {
                throw new InformationalException(PasswordUtils.PASSREQ);
            }
        }
    }
}
