using System;
using System.Globalization;
using System.Text;
using DG.Exceptions;

namespace DG.DB.Utils
{
    using Common = DG.Environment.Common;

    /// <summary>
    /// Company settings ("registry"), counters, rights and the sign-in of the application user.
    /// The registry is a tree of keys (CoRegKeys, root parent 0) holding named, typed values
    /// (CoRegValues) in the company database. A subkey is a path of key names joined by "\",
    /// such as "Config\G/L"; the Co_ procedures of the company database walk it.
    /// </summary>
    public static partial class Core
    {
        private const string REG_TYPE_STRING = "S";
        private const string REG_TYPE_INT = "I";
        private const string REG_TYPE_DATETIME = "T";
        private const int REG_VALUE_SIZE = 4000;
        private const string RIGHTS_MESSAGE = "You have insufficient security rights to perform the requested operation.";

        #region Registry

        /// <summary>The KeyID of the subkey below lParentID, or -1 when a key of the path does not exist.</summary>
        public static int GetRegKeyID(int lParentID, string strSubKey)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRegKeyID", 3);
            cmd.AddInt("@vi_ParentID", lParentID);
            cmd.AddString("@vs_SubKey", strSubKey ?? string.Empty, 1000);
            cmd.AddInt("@vi_KeyID", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterInt("@vi_KeyID");
        }

        /// <summary>Adds the key strName below lParentID and returns its KeyID; an existing key is returned as it is.</summary>
        public static int InsertRegKey(int lParentID, string strName)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_InsertRegKey", 3);
            cmd.AddInt("@vi_ParentID", lParentID);
            cmd.AddString("@vs_Name", strName, 255);
            cmd.AddInt("@vi_KeyID", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterInt("@vi_KeyID");
        }

        /// <summary>The value as stored (string, int or DateTime by its type), or null when it does not exist.</summary>
        public static object GetRegValue(int lParentID, string strSubKey, string strName)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRegValue", 5);
            cmd.AddInt("@vi_ParentID", lParentID);
            cmd.AddString("@vs_SubKey", strSubKey ?? string.Empty, 1000);
            cmd.AddString("@vs_Name", strName, 255);
            cmd.AddString("@vs_Type", string.Empty, 1, Command.ParameterDirection.Output);
            cmd.AddString("@vs_Value", string.Empty, REG_VALUE_SIZE, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);

            string sType = cmd.NZParameterString("@vs_Type").Trim();
            if (sType.Length == 0)
            {
                return null;
            }
            string sValue = cmd.NZParameterString("@vs_Value");
            switch (sType)
            {
                case REG_TYPE_INT:
                    return sValue.Trim().Length == 0 ? 0 : int.Parse(sValue.Trim(), CultureInfo.InvariantCulture);
                case REG_TYPE_DATETIME:
                    return DateTime.Parse(sValue, CultureInfo.InvariantCulture);
                default:
                    return sValue;
            }
        }

        /// <summary>The value converted to iDataType (REG_DATATYPE); REG_SZ gives its text.</summary>
        public static object GetRegValue(int lParentID, string strSubKey, string strName, int iDataType)
        {
            object vntValue = GetRegValue(lParentID, strSubKey, strName);
            if (vntValue != null && iDataType == (int)REG_DATATYPE.REG_SZ)
            {
                return Convert.ToString(vntValue, CultureInfo.InvariantCulture);
            }
            return vntValue;
        }

        public static void SetRegValueString(int lParentID, string strSubKey, string strName, string strValue)
        {
            SetRegValue(lParentID, strSubKey, strName, REG_TYPE_STRING, strValue ?? string.Empty);
        }

        public static void SetRegValueInt(int lParentID, string strSubKey, string strName, int lValue)
        {
            SetRegValue(lParentID, strSubKey, strName, REG_TYPE_INT, lValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Writes the value, making the keys of the path that are missing.</summary>
        private static void SetRegValue(int lParentID, string strSubKey, string strName, string sType, string sValue)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_SetRegValue", 5);
            cmd.AddInt("@vi_ParentID", lParentID);
            cmd.AddString("@vs_SubKey", strSubKey ?? string.Empty, 1000);
            cmd.AddString("@vs_Name", strName, 255);
            cmd.AddString("@vs_Type", sType, 1);
            cmd.AddString("@vs_Value", sValue, REG_VALUE_SIZE);
            Connection.ExecuteCommand(cmd);
        }

        public static void DeleteRegValue(int lParentID, string strSubKey, string strName)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_DeleteRegValue", 3);
            cmd.AddInt("@vi_ParentID", lParentID);
            cmd.AddString("@vs_SubKey", strSubKey ?? string.Empty, 1000);
            cmd.AddString("@vs_Name", strName, 255);
            Connection.ExecuteCommand(cmd);
        }

        /// <summary>The path below the root of a module's settings key, e.g. "Config\G/L".</summary>
        public static string GetRegSubKeyText(REG_SUBKEY_ENUM nSubKey)
        {
            switch (nSubKey)
            {
                case REG_SUBKEY_ENUM.GL: return @"Config\G/L";
                case REG_SUBKEY_ENUM.AP: return @"Config\A/P";
                case REG_SUBKEY_ENUM.AR: return @"Config\A/R";
                case REG_SUBKEY_ENUM.CB: return @"Config\C/B";
                case REG_SUBKEY_ENUM.PR: return @"Config\P/R";
                case REG_SUBKEY_ENUM.IC: return @"Config\I/C";
                case REG_SUBKEY_ENUM.PO: return @"Config\P/O";
                case REG_SUBKEY_ENUM.SO: return @"Config\S/O";
                case REG_SUBKEY_ENUM.SC: return @"Config\S/C";
                case REG_SUBKEY_ENUM.SH: return @"Config\S/H";
                default: throw new ArgumentOutOfRangeException("nSubKey", nSubKey, "Unknown registry subkey.");
            }
        }

        public static object GetRegValueEZ(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return GetRegValue(REG_ROOT.HKEY_LOCAL_MACHINE, GetRegSubKeyText(nSubKey), strName);
        }

        /// <summary>0 when the value does not exist.</summary>
        public static int GetRegValueEZInt(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return (int)Math.Round(GetRegValueEZDouble(nSubKey, strName));
        }

        /// <summary>0 when the value does not exist; an empty or non-numeric value is 0 too.</summary>
        public static int NZGetRegValueEZInt(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            object vntValue = GetRegValueEZ(nSubKey, strName);
            double dValue;
            if (vntValue is int)
            {
                return (int)vntValue;
            }
            return double.TryParse(Convert.ToString(vntValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue)
                ? (int)Math.Round(dValue) : 0;
        }

        /// <summary>0 when the value does not exist.</summary>
        public static double GetRegValueEZDouble(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            object vntValue = GetRegValueEZ(nSubKey, strName);
            if (vntValue == null || (vntValue is string && ((string)vntValue).Trim().Length == 0))
            {
                return 0;
            }
            return Convert.ToDouble(vntValue, CultureInfo.InvariantCulture);
        }

        public static currency GetRegValueEZCurrency(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return (currency)GetRegValueEZDouble(nSubKey, strName);
        }

        /// <summary>False when the value does not exist; "true"/"false" or a number (non-zero is true).</summary>
        public static bool GetRegValueEZBool(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return ToBool(GetRegValueEZ(nSubKey, strName));
        }

        private static bool ToBool(object vntValue)
        {
            string sValue = Convert.ToString(vntValue, CultureInfo.InvariantCulture).Trim();
            bool bValue;
            if (sValue.Length == 0)
            {
                return false;
            }
            if (bool.TryParse(sValue, out bValue))
            {
                return bValue;
            }
            return double.Parse(sValue, CultureInfo.InvariantCulture) != 0;
        }

        /// <summary>An empty string when the value does not exist.</summary>
        public static string GetRegValueEZString(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return Convert.ToString(GetRegValueEZ(nSubKey, strName), CultureInfo.InvariantCulture);
        }

        /// <summary>Like GetRegValueEZString, trimmed.</summary>
        public static string NZGetRegValueEZString(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return GetRegValueEZString(nSubKey, strName).Trim();
        }

        /// <summary>Basic.DateNull when the value does not exist or is empty.</summary>
        public static DateTime NZGetRegValueEZDateTime(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            object vntValue = GetRegValueEZ(nSubKey, strName);
            if (vntValue is DateTime)
            {
                return (DateTime)vntValue;
            }
            DateTime dtValue;
            return DateTime.TryParse(Convert.ToString(vntValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue)
                ? dtValue : Basic.DateNull;
        }

        public static void SetRegValueEZInt(REG_SUBKEY_ENUM nSubKey, string strName, int lValue)
        {
            SetRegValueInt(REG_ROOT.HKEY_LOCAL_MACHINE, GetRegSubKeyText(nSubKey), strName, lValue);
        }

        public static void SetRegValueEZDateTime(REG_SUBKEY_ENUM nSubKey, string strName, DateTime dtValue)
        {
            SetRegValue(REG_ROOT.HKEY_LOCAL_MACHINE, GetRegSubKeyText(nSubKey), strName, REG_TYPE_DATETIME,
                dtValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>A value of the system database (CoSystem..CoSysRegValues), empty when it does not exist.</summary>
        public static string GetCoSystemRegValueString(string strName)
        {
            Results rs = null;
            string sValue = string.Empty;
            SQLString sql = new SQLString("SELECT Value FROM " + Common.SystemDatabaseName + "..CoSysRegValues WHERE Name = [@Name]");
            sql.addString("@Name", strName);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                sValue = rs.NZFieldValueString("Value");
            }
            Connection.CloseResults(rs);
            return sValue;
        }

        /// <summary>Whether every user's password must pass the strength rules (System\RequireStrongPassword).</summary>
        public static bool SystemRequiresStrongPassword
        {
            get
            {
                return ToBool(GetRegValue(REG_ROOT.HKEY_LOCAL_MACHINE, "System", "RequireStrongPassword"));
            }
        }

        #endregion

        #region Counters

        /// <summary>
        /// The next ID for a column that its table fills by counter (CoCounters). A counter that
        /// does not exist yet starts after the highest value the column holds.
        /// </summary>
        public static int GetCounter(string strTableName, string strColumnName)
        {
            Results rs = null;
            SQLString sql = new SQLString("SELECT Counter FROM CoCounters WHERE TableName = [@TableName] AND ColumnName = [@ColumnName]");
            sql.addString("@TableName", strTableName);
            sql.addString("@ColumnName", strColumnName);
            bool bExists = Connection.ExecuteSQLStringWithRs(sql, out rs);
            Connection.CloseResults(rs);
            if (!bExists)
            {
                sql = new SQLString("INSERT INTO CoCounters (TableName, ColumnName, Counter) SELECT [@TableName], [@ColumnName], ISNULL(MAX(["
                    + SqlName(strColumnName) + "]), 0) FROM [" + SqlName(strTableName) + "]");
                sql.addString("@TableName", strTableName);
                sql.addString("@ColumnName", strColumnName);
                Connection.ExecuteSQLString(sql);
            }

            Command cmd = new Command();
            cmd.SetProcedure("Co_GetCounter", 3);
            cmd.AddString("@vs_TableName", strTableName, 128);
            cmd.AddString("@vs_ColumnName", strColumnName, 128);
            cmd.AddInt("@vi_Counter", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterInt("@vi_Counter");
        }

        private static string SqlName(string sName)
        {
            foreach (char c in sName)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    throw new ArgumentException("Invalid table or column name: " + sName);
                }
            }
            return sName;
        }

        /// <summary>
        /// Hands out the number that the registry value holds and stores the one after it. The
        /// trailing digits are counted up and keep their width ("SO0099" gives "SO0100"); a value
        /// that does not exist starts at "1".
        /// </summary>
        public static string GetRegCounter(int lParentID, string strSubKey, string strName)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRegCounter", 4);
            cmd.AddInt("@vi_ParentID", lParentID);
            cmd.AddString("@vs_SubKey", strSubKey ?? string.Empty, 1000);
            cmd.AddString("@vs_Name", strName, 255);
            cmd.AddString("@vs_Counter", string.Empty, 50, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.NZParameterString("@vs_Counter").Trim();
        }

        public static string GetRegCounterEZ(REG_SUBKEY_ENUM nSubKey, string strName)
        {
            return GetRegCounter(REG_ROOT.HKEY_LOCAL_MACHINE, GetRegSubKeyText(nSubKey), strName);
        }

        /// <summary>Hands out the item's next serial number (ICItems.NextSerialNumber) and stores the one after it.</summary>
        public static string GetItemSerialCounter(int lItemID)
        {
            Results rs = null;
            string sSerial = string.Empty;
            SQLString sql = new SQLString("SELECT NextSerialNumber FROM ICItems WHERE ItemID = [@ItemID]");
            sql.addInt("@ItemID", lItemID);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                sSerial = rs.NZFieldValueString("NextSerialNumber").Trim();
            }
            Connection.CloseResults(rs);
            if (sSerial.Length == 0)
            {
                sSerial = "1";
            }

            sql = new SQLString("UPDATE ICItems SET NextSerialNumber = [@NextSerialNumber] WHERE ItemID = [@ItemID]");
            sql.addString("@NextSerialNumber", NextCounterText(sSerial));
            sql.addInt("@ItemID", lItemID);
            Connection.ExecuteSQLString(sql);
            return sSerial;
        }

        /// <summary>Counts up the trailing digits of a counter text and keeps their width.</summary>
        private static string NextCounterText(string sValue)
        {
            int iPos = sValue.Length;
            while (iPos > 0 && char.IsDigit(sValue[iPos - 1]))
            {
                iPos--;
            }
            string sDigits = sValue.Substring(iPos);
            string sNext = (sDigits.Length == 0 ? 1 : long.Parse(sDigits, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
            return sValue.Substring(0, iPos) + sNext.PadLeft(sDigits.Length, '0');
        }

        #endregion

        #region Rights

        /// <summary>The rights bits (CO_RIGHTS_ENUM) that the user, or the app user when strUserID is empty, holds on the object.</summary>
        public static int GetRights(string strSecuredObjectID, string strUserID = "")
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRights", 3);
            cmd.AddString("@vs_UserID", string.IsNullOrEmpty(strUserID) ? Common.AppUserName : strUserID, 50);
            cmd.AddString("@vs_SecuredObjectID", strSecuredObjectID, 50);
            cmd.AddInt("@vi_Rights", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterInt("@vi_Rights");
        }

        public static bool HasRights(string strSecuredObjectID, CO_RIGHTS_ENUM nRights, string strUserID = "")
        {
            return (GetRights(strSecuredObjectID, strUserID) & (int)nRights) == (int)nRights;
        }

        /// <summary>Throws InsufficientRightsException unless the user holds all the rights asked for.</summary>
        public static void CheckRights(string strSecuredObjectID, CO_RIGHTS_ENUM nRights, string strUserID = "")
        {
            if (!HasRights(strSecuredObjectID, nRights, strUserID))
            {
                throw new InsufficientRightsException(RIGHTS_MESSAGE);
            }
        }

        #endregion

        #region Branches and list filters

        /// <summary>Values kept for the signed-in user until the next login or shutdown.</summary>
        public static class Cache
        {
            private static string _sBranchIDList;

            /// <summary>The user's branches (CoUserBranches) as "(1,2)", empty when none are assigned.</summary>
            public static string BranchIDList
            {
                get
                {
                    if (_sBranchIDList == null)
                    {
                        Results rs = null;
                        StringBuilder sb = new StringBuilder();
                        SQLString sql = new SQLString("SELECT BranchID FROM CoUserBranches WHERE UserID = [@UserID] ORDER BY BranchID");
                        sql.addString("@UserID", Common.AppUserName);
                        if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                        {
                            while (rs.HasMoreRecords())
                            {
                                sb.Append(sb.Length == 0 ? "(" : ",").Append(rs.FieldValueInt("BranchID").ToString(CultureInfo.InvariantCulture));
                                rs.MoveNext();
                            }
                        }
                        Connection.CloseResults(rs);
                        _sBranchIDList = sb.Length == 0 ? string.Empty : sb.Append(")").ToString();
                    }
                    return _sBranchIDList;
                }
            }

            public static void Clear()
            {
                _sBranchIDList = null;
            }
        }

        /// <summary>True when branches are in use (G/L UseBranches) and the user is limited to some of them.</summary>
        public static bool FilterByBranches
        {
            get { return GetRegValueEZBool(REG_SUBKEY_ENUM.REG_SUBKEY_BRANCH, "UseBranches") && Cache.BranchIDList.Length > 0; }
        }

        /// <summary>Adds a saved filter of a list dialog (ListDialogFilters). The filters are shared by all users, so strUserID is not stored.</summary>
        public static void AddListFilter(string strDialogType, string strFilterName, string strFilterString, string strUserID, bool bComplex)
        {
            SQLString sql = new SQLString("INSERT INTO ListDialogFilters (DialogType, FilterName, FilterString, Complex) VALUES ([@DialogType], [@FilterName], [@FilterString], [@Complex])");
            sql.addString("@DialogType", strDialogType);
            sql.addString("@FilterName", strFilterName);
            sql.addString("@FilterString", strFilterString);
            sql.addBool("@Complex", bComplex);
            Connection.ExecuteSQLString(sql);
        }

        public static void DeleteListFilter(string strDialogType, string strFilterName)
        {
            SQLString sql = new SQLString("DELETE FROM ListDialogFilters WHERE DialogType = [@DialogType] AND FilterName = [@FilterName]");
            sql.addString("@DialogType", strDialogType);
            sql.addString("@FilterName", strFilterName);
            Connection.ExecuteSQLString(sql);
        }

        #endregion

        #region Login

        /// <summary>
        /// Signs the app user in to the company's database: opens the connection on it, checks the
        /// user's password (the protected-data store once it holds one, else the plain one of
        /// CoUsers when EncType is 0) and fills Common. Returns false for an unknown or inactive
        /// user or a wrong password. The DG server and port are not used; lForcedUserLeaseID, when
        /// above 0, is the session's LeaseID.
        /// </summary>
        public static bool EALogin(string sSQLServer, string sCompanyID, string sAppUserID, string sAppUserPassword, int iApplicationID,
            int lForcedUserLeaseID, string sDGServer, int iDGServerPort, int lBranchID, string profileName = "")
        {
            Results rs = null;
            string sDatabase = string.Empty;

            Connection.OpenConnection(sSQLServer, Common.SystemDatabaseName, Common.SqlUserName, Common.SqlPassword, Common.ExecutingAppName);
            SQLString sql = new SQLString("SELECT DBName FROM " + Common.SystemDatabaseName + "..CoCompanies WHERE CompanyID = [@CompanyID]");
            sql.addString("@CompanyID", sCompanyID);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                sDatabase = rs.NZFieldValueString("DBName").Trim();
            }
            Connection.CloseResults(rs);
            if (sDatabase.Length == 0)
            {
                Connection.CloseConnection();
                throw new InformationalException("Company '" + sCompanyID + "' does not exist.");
            }
            Connection.ChangeDatabase(sDatabase);

            string sUserID = AuthenticatedUserID(sAppUserID, sAppUserPassword ?? string.Empty);
            if (sUserID == null)
            {
                Connection.CloseConnection();
                return false;
            }

            Common.SqlServerName = sSQLServer;
            Common.Company = sCompanyID;
            Common.CompanyDatabase = sDatabase;
            Common.AppUserName = sUserID;
            Common.BranchID = lBranchID;
            Cache.Clear();
            Common.LeaseID = lForcedUserLeaseID > 0 ? lForcedUserLeaseID
                : int.Parse(GetRegCounter(REG_ROOT.HKEY_LOCAL_MACHINE, "System", "UserLeaseID"), CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>The stored UserID of an active user whose password matches, else null.</summary>
        private static string AuthenticatedUserID(string sAppUserID, string sPassword)
        {
            Results rs = null;
            string sUserID = null;
            string sStored = string.Empty;
            int iEncType = 0;
            SQLString sql = new SQLString("SELECT UserID, Password, EncType, Active FROM CoUsers WHERE UserID = [@UserID]");
            sql.addString("@UserID", (sAppUserID ?? string.Empty).Trim());
            if (Connection.ExecuteSQLStringWithRs(sql, out rs) && rs.NZFieldValueBool("Active"))
            {
                sUserID = rs.FieldValueString("UserID").Trim();
                sStored = rs.NZFieldValueString("Password");
                iEncType = rs.NZFieldValueInt("EncType");
            }
            Connection.CloseResults(rs);
            if (sUserID == null)
            {
                return null;
            }

            // A password set through CoUser is kept in the protected-data store even for a user whose
            // row still holds a plain one (EncType 0), so the store decides once it has a value.
            var objStored = DGProtectedData.Instance.Get(DGProtectedDataValue.enmCategory.CoUserPassword, sUserID);
            if (objStored == null && iEncType == 0)
            {
                return sStored == sPassword ? sUserID : null;
            }
            var objContext = DGProtectedData.ParseContext(Common.ExecutingAppName);
            return DGProtectedData.Instance.TestValue(objContext, sUserID, objStored, sPassword) ? sUserID : null;
        }

        /// <summary>Signs the app user out: closes the connection and clears what EALogin filled.</summary>
        public static void EAShutDown()
        {
            Connection.CloseConnection();
            Common.AppUserName = string.Empty;
            Common.Company = string.Empty;
            Common.CompanyDatabase = string.Empty;
            Common.BranchID = 0;
            Common.LeaseID = 0;
            Cache.Clear();
        }

        #endregion
    }
}
