/*
 * Sets up and removes the SQL Server side of the application: a shared system database with two
 * SQL logins, and company databases built from DDL script files and listed in the system
 * database's CoCompanies table. Every method works through the static Connection object and moves
 * its current database with ChangeDatabase, so each step depends on which database the step before
 * left current. InitializeSQLServer has to run before CreateCompany. CreateCompany undoes its own
 * partial work when it fails and returns the connection to the system database in a finally block.
 * GetSQLVersion, Initialized and CompanyCount each open their own connection to master and close
 * it when done.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// The ProgId attribute names the class for COM clients that create it by ProgId. Because
    /// Obsolete is given no error flag, each compile-time use of the class produces a warning
    /// rather than an error.
    /// </summary>
    [ProgId("CoEngine_NET.CoEngine")]
    [Obsolete("To be removed in the next major version. Things must first be split into client and server functions.")]
    public class CoEngine
    {
        const string ME_NAME = "CoEngine";
        const int CLS_ERROR_CODE = 90000;

        /// <summary>
        /// Connection-string keywords that select Windows authentication in SQL Server connection
        /// strings.
        /// </summary>
        const string TRUSTED_CON = "Trusted_Connection=yes";
        const string INTEGRATED_SEC = "Integrated Security=SSPI";

        /// <summary>
        /// Asks over the already open connection whether the database named by
        /// Common.SystemDatabaseName exists. Unlike Initialized, it opens no connection of its own
        /// and checks the configured name rather than the literal CoSystem.
        /// </summary>
        public bool SQLServerIsInitialized()
        {
            return DG.DB.Utils.General.DatabaseExists(Common.SystemDatabaseName);
        }

        /// <summary>
        /// Needs a connection already open with rights to create logins and databases. It creates
        /// the exec and read logins, then the system database, makes the exec login a db_owner user
        /// of that database, and runs the system DDL scripts. Any failure is reported as a
        /// FatalInformationalException once the completed steps have been rolled back.
        /// </summary>
        public void InitializeSQLServer(
            string strServer,
            ref string strDataDeviceFilename,
            int lDataSize,
            ref string strLogDeviceFilename,
            int lLogSize
            )
        {
            string strSQL = string.Empty;
            string ddlPath = string.Empty;
            // These flags record which creation steps finished. The catch block drops only what
            // they mark, so a login or database that existed before this call, and made
            // sp_addlogin or CreateDatabase fail, is left alone.
            bool bCreatedExecLogin = false;
            bool bCreatedReadLogin = false;
            bool bCreatedSystemDatabase = false;

            try
            {
                SQLString sqlString = new SQLString();
                sqlString.Append(@"
SELECT SERVERPROPERTY('IsIntegratedSecurityOnly') AS [Authentication Mode]");
                // SERVERPROPERTY('IsIntegratedSecurityOnly') returns 1 when the server accepts
                // only Windows logins, and the SQL logins created next could not be used then.
                // This throw is inside the try, so the catch below still runs, but it drops only
                // what this call created, which is nothing yet.
                if (Connection.GetSingleDBValueInt(sqlString.getSQLString()) == 1)
                {
                    // The catch below wraps this exception in a second
                    // FatalInformationalException, whose message ends with this one's text.
                    throw new FatalInformationalException("SQL Server must have mixed mode authentication enabled to proceed.");
                }

                // If this first sp_addlogin throws, no flag is set yet, so the catch block builds
                // an empty batch and drops nothing.
                strSQL = "sp_addlogin " + Common.DEFAULTSQLEXECUSERNAME + ", " + Basic.SQLQuotedString("<EXEC_LOGIN_PASSWORD>");
                Connection.Execute(strSQL);
                bCreatedExecLogin = true;

                // The read login is created second. A failure here rolls back only the exec login,
                // because bCreatedReadLogin is still false.
                strSQL = "sp_addlogin " + Common.DEFAULTSQLREADUSERNAME + ", " + Basic.SQLQuotedString("<READ_LOGIN_PASSWORD>");
                Connection.Execute(strSQL);
                bCreatedReadLogin = true;

                // The database is created with the caller's device file names and sizes. The flag
                // is set at once so that a failure in any later step drops it again.
                DG.DB.Utils.General.CreateDatabase(Common.SystemDatabaseName, strDataDeviceFilename, lDataSize, strLogDeviceFilename, lLogSize);
                bCreatedSystemDatabase = true;
                // sp_adduser, sp_addrolemember and the DDL script all act on the current database.
                // The connection therefore has to be switched into the new system database before
                // they run.
                Connection.ChangeDatabase(Common.SystemDatabaseName);

                // Puts the new system database into the SIMPLE recovery model, as SetDBOptions
                // explains.
                SetDBOptions(Common.SystemDatabaseName);

                // Maps the exec login to a database user of the same name inside the system
                // database.
                strSQL = "sp_adduser " + Common.DEFAULTSQLEXECUSERNAME + ", " + Common.DEFAULTSQLEXECUSERNAME;
                Connection.Execute(strSQL);

                // Sets the exec login's default database. The name CoSystem is written here as a
                // literal rather than taken from Common.SystemDatabaseName, so the two must agree.
                strSQL = "sp_defaultdb " + Common.DEFAULTSQLEXECUSERNAME + ", CoSystem";
                Connection.Execute(strSQL);

                // Membership in db_owner gives the exec user full rights over every object the DDL
                // script creates in this database.
                strSQL = "EXEC sp_addrolemember N'db_owner', N" + Basic.SQLQuotedString(Common.DEFAULTSQLEXECUSERNAME);
                Connection.Execute(strSQL);

                string ddlLocation = string.Empty;

                // The script file names below are added to this folder by plain concatenation.
                // They resolve only when the path returned by GetDDLPath ends with a directory
                // separator.
                ddlPath = Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.System);
                if (System.IO.Directory.Exists(ddlPath))
                {
                    // CoSystem.sql runs against the system database, which was made current above.
                    AuDDL.Au_ExecSQLFile(ddlPath + (@"CoSystem.sql"));
                    // GetDirectoryName removes the executable's file name. For an executable at
                    // C:\App\x.exe the value stored as AppPath is C:\App, quoted as an SQL string.
                    string sDirPath = Basic.SQLQuotedString(Path.GetDirectoryName(Common.ExecutingAppPath));
                    strSQL = "EXEC Co_SetSysRegValue @vs_Name ='AppPath',@vs_Type ='S', @vs_Value = " + sDirPath;
                    Connection.Execute(strSQL);

                    // eacrp.sql runs only when the running application's major version is below 7.
                    // A 6.x build runs it, while 7.0 and later skip it.
                    if (Common.ExecutingAppVersion.Major < 7)
                    {
                        AuDDL.Au_ExecSQLFile(ddlPath + @"eacrp.sql");
                    }
                }
                else
                {
                    // A missing DDL folder counts as a failure, so the catch drops the logins and
                    // the database created above.
                    throw new System.ApplicationException("DDL folder does not exist in " + ddlPath + ".");
                }
            }
            catch (Exception e)
            {
                // This undoes only the steps this call completed, so a system database and logins
                // that existed before the call are left in place.
                strSQL = string.Empty;
                // All drops go into one batch: the database first, then the two logins. Each drop
                // is guarded by IF EXISTS, so the batch does not fail on an object that is already
                // gone.
                if (bCreatedSystemDatabase)
                {
                    strSQL += "IF EXISTS (SELECT name FROM dbo.sysdatabases WHERE name = " + Basic.SQLQuotedString(Common.SystemDatabaseName) + ") \r\n" +
                                "DROP DATABASE " + Common.SystemDatabaseName + "";
                    strSQL += "\r\n";
                }
                if (bCreatedExecLogin)
                {
                    strSQL += "IF EXISTS (SELECT name FROM syslogins WHERE name LIKE " + Basic.SQLQuotedString(Common.DEFAULTSQLEXECUSERNAME) + ") \r\n" +
                                "EXEC sp_droplogin " + Common.DEFAULTSQLEXECUSERNAME + "";
                    strSQL += "\r\n";
                }
                if (bCreatedReadLogin)
                {
                    strSQL += "IF EXISTS (SELECT name FROM syslogins WHERE name LIKE " + Basic.SQLQuotedString(Common.DEFAULTSQLREADUSERNAME) + ") \r\n" +
                                "EXEC sp_droplogin " + Common.DEFAULTSQLREADUSERNAME + "";
                    strSQL += "\r\n";
                }
                // The connection moves to master before the batch runs, because SQL Server will
                // not drop a database that is the current database of the session issuing the
                // drop.
                Connection.ChangeDatabase(Common.MasterDatabaseName);
                if (strSQL.Length > 0)
                {
                    // If this cleanup batch throws, its exception leaves the method in place of
                    // the wrapped exception below.
                    Connection.Execute(strSQL);
                }

                // The original exception becomes the inner exception, and its message is added to
                // the end of the text shown to the user.
                throw new FatalInformationalException("The SQL server could not be initialized. Please contact Brightwave Software customer support for assistance.  " + e.Message, e);
            }
        }

        /// <summary>
        /// Drops the system database first, then the read login, then the exec login. This is the
        /// reverse of the order in which InitializeSQLServer creates them.
        /// </summary>
        public void TerminateSQLServer(string strServer)
        {
            string currentDB = Connection.Database;
            // A session cannot drop its own current database, so the method stops with an
            // exception that carries no message when connected to the system database. The caller
            // must first switch to another database, such as master.
            if (currentDB.Equals(Common.SystemDatabaseName))
            {
                throw new System.Exception();
            }
            DG.DB.Utils.General.DropDatabase(Common.SystemDatabaseName);
            // Both logins are dropped only after their database user in the system database is
            // gone along with that database.
            string strSQL = "sp_droplogin " + Common.DEFAULTSQLREADUSERNAME;
            Connection.Execute(strSQL);
            strSQL = "sp_droplogin " + Common.DEFAULTSQLEXECUSERNAME;
            Connection.Execute(strSQL);
        }

        /// <summary>
        /// Returns a new configuration object. The caller fills it in before passing it to
        /// CreateCompany, SetNewDBDefaults or SetNewCountryDefaults.
        /// </summary>
        public CoCompanyConfig CreateCompanyConfig()
        {
            return new CoCompanyConfig();
        }

        void DoEvents()
        {
        }

        /// <summary>
        /// Writes tax settings for the country in the configuration into the company database named
        /// by Common.CompanyDatabase. That value has to be set first, for example by
        /// SetNewDBDefaults or CreateCompany. The method then runs the country's post-creation
        /// script if the file exists.
        /// </summary>
        public void SetNewCountryDefaults(string strServer, CoCompanyConfig cc)
        {
            // Opens the shared connection with the UseWA user argument and an empty password, and
            // leaves it open when the method returns.
            Connection.OpenConnection(strServer, Common.CompanyDatabase, "UseWA", string.Empty, Common.ExecutingAppName);

            // Both values are stored as integers under the Config key, with 0 passed as the parent
            // key.
            Core.SetRegValueInt(0, "Config", "ConsumptionTaxType", (Int32)cc.TaxConsumptionType);
            Core.SetRegValueInt(0, "Config", "CompanyCountry", (Int32)cc.HomeCountry);

            // Only US, CA, UK and IE set these flags; any other HomeCountry writes none of them.
            // UK and IE share one case: ReconcileAndAdjustTaxCalculations 2, tax codes required
            // and exemptions off. US gets 1 and CA gets 0, and both have exemptions on and vendor
            // tax codes not required.
            switch (cc.HomeCountry)
            {
                case Consts.Countries.US:
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCOMPANYCOUNTRY, "ReconcileAndAdjustTaxCalculations", 1);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "RequireTaxCodesVendors", 0);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "EnableTaxExemptions", 1);
                    break;

                case Consts.Countries.CA:
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCOMPANYCOUNTRY, "ReconcileAndAdjustTaxCalculations", 0);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "EnableTaxExemptions", 1);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "RequireTaxCodesVendors", 0);
                    break;

                case Consts.Countries.UK:
                case Consts.Countries.IE:
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCOMPANYCOUNTRY, "ReconcileAndAdjustTaxCalculations", 2);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "EnableTaxExemptions", 0);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "RequireTaxCodesVendors", 1);
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.CO_ConfigCONSUMPTIONTAXTYPE, "RequireTaxCodes", 1);
                    break;
            }

            string fileName = string.Empty;
            // The default label shares the US block, so every country other than CA, UK or IE
            // picks CoPostCompanyCreate_US.sql. IE has its own script here, although it shares the
            // flags above with UK.
            switch (cc.HomeCountry)
            {
                case Consts.Countries.US:
                default:
                    {
                        fileName = System.IO.Path.Combine(Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.Company), "CoPostCompanyCreate_US.sql");
                        break;
                    }

                case Consts.Countries.CA:
                    {
                        fileName = System.IO.Path.Combine(Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.Company), "CoPostCompanyCreate_CA.sql");
                        break;
                    }

                case Consts.Countries.UK:
                    {
                        fileName = System.IO.Path.Combine(Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.Company), "CoPostCompanyCreate_UK.sql");
                        break;
                    }

                case Consts.Countries.IE:
                    {
                        fileName = System.IO.Path.Combine(Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.Company), "CoPostCompanyCreate_IE.sql");
                        break;
                    }
            }

            // A missing country script is skipped without error. The CoPostCompanyCreate.sql run
            // by SetNewDBDefaults has no such existence check.
            if (System.IO.File.Exists(fileName))
            {
                AuDDL.Au_ExecSQLFile(fileName);
            }

        }

        /// <summary>
        /// Applies the posting periods and the inventory cost method from a configuration to an
        /// existing company's Config registry key, then runs CoPostCompanyCreate.sql again. As a
        /// side effect it sets Common.Company and Common.CompanyDatabase, so later registry calls
        /// and SetNewCountryDefaults act on this company.
        /// </summary>
        public void SetNewDBDefaults(
            string strServer,
            string strCompanyID, CoCompanyConfig cc)
        {
            int nRegKey = 0;
            int nTemp;

            DoEvents();

            //plug this into a global variable for common::GetRegValue()
            Common.Company = strCompanyID;
            Common.CompanyDatabase = cc.Database;
            // Opens the shared connection to the company database named just above, and leaves it
            // open for the registry writes and the script.
            Connection.OpenConnection(strServer, Common.CompanyDatabase, "UseWA", string.Empty, Common.ExecutingAppName);

            DoEvents();

            //for some reason (probably SQL server related) the first 1 or 2 GetRegKeyID's call fail. so, we loop until the first good value is returned
            nTemp = 0;
            // Calls GetRegKeyID up to 1000 times while it returns -1, and the first other value
            // ends the loop. If all 1000 calls return -1, that -1 is passed as the key to every
            // setter below.
            do
            {
                nRegKey = Core.GetRegKeyID(0, "Config");
                nTemp++;
            } while (nRegKey == -1 && nTemp < 1000);

            // Each module's period goes under its own subkey of the Config key found above.
            // PostYear is taken from the G/L post period's Year, so it always matches that period.
            GLLibrary.GL_SetPeriods(nRegKey, "G/L", "PostPeriods", cc.GLPostPeriods);
            GLLibrary.GL_SetPeriod(nRegKey, "G/L", "PostPeriod", cc.GLPostPeriod);
            Core.SetRegValueInt(nRegKey, "G/L", "PostYearFlag", cc.PostYearFlag);
            Core.SetRegValueInt(nRegKey, "G/L", "PostYear", cc.GLPostPeriod.Year);
            GLLibrary.GL_SetPeriod(nRegKey, "C/B", "PostPeriod", cc.CBPostPeriod);
            GLLibrary.GL_SetPeriod(nRegKey, "A/P", "PostPeriod", cc.APPostPeriod);
            GLLibrary.GL_SetPeriod(nRegKey, "A/R", "PostPeriod", cc.ARPostPeriod);
            Core.SetRegValueString(nRegKey, "I/C", "CostMethod", cc.ICCostMethod);
            GLLibrary.GL_SetPeriod(nRegKey, "I/C", "PostPeriod", cc.ICPostPeriod);
            GLLibrary.GL_SetPeriod(nRegKey, "P/R", "PostPeriod", cc.PRPostPeriod);
            // Path.Combine is used here, so unlike the concatenated paths elsewhere this call does
            // not depend on a trailing separator in the DDL path.
            AuDDL.Au_ExecSQLFile(System.IO.Path.Combine(Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.Company), "CoPostCompanyCreate.sql"));
        }

        /// <summary>
        /// Registers a company in CoSystem..CoCompanies and creates its database. Unless
        /// bCreateSkeletonCompany is true, it also builds the full schema from the company DDL
        /// folder, creates database users and admin rights, and seeds the registry. A skeleton
        /// company gets only the database and its CoCompanies row with DBTypeID. Whatever happens,
        /// the connection ends on the system database.
        /// </summary>
        public CoConnectionInstance CreateCompany(
            string strServer,
            string strCompanyID,
            CoCompanyConfig cc,
            int iDBTypeID,
            bool bCreateSkeletonCompany
            )
        {
            CoConnectionInstance returnConnection = null;
            string strEmployeeID;
            CoConnectionInstance ci = null;
            Results rs = null;
            string strSQL = string.Empty;
            bool bCreatedCompanyDatabase = false;

            try
            {
                //we are creating a company so we must access the CoSystem database
                Connection.ChangeDatabase(Common.SystemDatabaseName);

                //check if the ID already exists
                strSQL = "SELECT 1 FROM CoSystem..CoCompanies WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID);
                // GetResults returns true when the query yields a row, so an existing CompanyID
                // stops creation before anything is made. At that point bCreatedCompanyDatabase is
                // still false, so the catch has nothing to undo.
                if (Connection.GetResults(strSQL, out rs))
                {
                    throw new InformationalException("CompanyID '" + strCompanyID + "' already exists.");
                }
                Connection.CloseResults(rs);

                //create the company database
                DG.DB.Utils.General.CreateDatabase(cc.Database, cc.DataDeviceFileName, cc.DataSize, cc.LogDeviceFileName, cc.LogSize);
                // From here on, a failure makes the catch drop the new database and delete its
                // CoCompanies row.
                bCreatedCompanyDatabase = true;

                //insert company into CoSystem DB
                strEmployeeID = "Admin"; //we just need somebody ID to use, so just make one up for now
                // Every text value is passed through SQLQuotedString before it goes into the
                // INSERT. CreatorID and UpdatorID both get the fixed Admin ID.
                strSQL = "INSERT INTO CoSystem..CoCompanies " +
                                "(CompanyID, CompanyName, Address, City, State, Zip, Country, Phone1, Phone2, Fax, EIN, Remarks, " +
                                    "DBName, CreatorID, UpdatorID) " +
                                "VALUES (";
                strSQL = strSQL + Basic.SQLQuotedString(strCompanyID) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.CompanyName) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Address) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.City) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.State) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Zip) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Country) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Phone1) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Phone2) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Fax) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.EIN) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Company.Remarks) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(cc.Database) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(strEmployeeID) + ",";
                strSQL = strSQL + Basic.SQLQuotedString(strEmployeeID) + ")";
                Connection.Execute(strSQL);

                int nProgramVersionKey;
                int nConfigKey;
                SQLStatement statement;

                // A skeleton company skips straight to the DBTypeID update below, with no schema,
                // users, rights or registry values.
                if (!bCreateSkeletonCompany)
                {
                    // The new company database is made current so that every script below creates
                    // its objects there, and not in CoSystem.
                    Connection.ChangeDatabase(cc.Database);

                    // Sets the new company database to SIMPLE recovery before any objects are
                    // created in it.
                    SetDBOptions(cc.Database);

                    string strDirectory = Core.CompanyDBUtils.GetDDLPath(Core.DatabaseType.Company);

                    // The scripts run in groups: all table scripts, then code-list and system-code
                    // data, constraints, triggers, views, grouped procedure files, single
                    // procedures, web tables, report data and LdData. Constraints, triggers and
                    // views can only refer to tables that already exist, so a script moved ahead
                    // of the tables it uses can fail.
                    if (System.IO.Directory.Exists(strDirectory))
                    {
                        AuDDL.Au_ExecSQLFile(strDirectory + "CoTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "GLTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CBTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ShTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "PRTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "APTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ARTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CMTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ICTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "POTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SOTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SCTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "PSTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "DataDict.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "TMTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "VWTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "RPTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "LdTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "MTTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "DBTables.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "RPPresTables.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "CodeListSettingsCreate.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SystemCodes.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "LookUpCtrlTypesCreate.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ListTypesCreate.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "Updatectls.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "SHCustomProprertyData.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "SOConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "APConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ARConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CBConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CMConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CoConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "GLConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ICConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "POConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "PRConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "PSConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SCConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "MTConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SHConstraints.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "DBConstraints.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "ICTriggers.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "MTTriggers.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SOTriggers.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SCTriggers.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "CMViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "GLViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "LdViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "APViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ARViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ICViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "POViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SCViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ShViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "RPViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CBViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SOViews.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "MTViews.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + "eagentStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "APStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ARStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CBStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CMStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "CoStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "GLStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "ICStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "POStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "PRStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "PSStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SCStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SHStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "SOStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "RPStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "MTStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "DBStoredProcedures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + "LdStoredProcedures.sql");

                        //copy sprocs to the database
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_DateValue.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetCounter.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetRegKeyID.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AR\AR_PostInvoice.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetRegValue.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\GL\GL_PostJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\GL\GL_PostJournalDetail.sql");

                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AP\AP_PostVoucher.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\CB\CB_PostReceipt.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\CB\CB_PostRegister.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetRegCounter.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetRegParentID.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_AdjustCost.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_ClosePicket.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_ComputePrice.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_Issue.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_Move.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_Receive.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Rpt\rpt_BOM.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostAccrual.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostBilling.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_ClosePicket.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_ComputeOrderTotal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_ComputeOrderUnshipped.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_ComputeQuote.sql");

                        //copy sprocs to the database
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AP\AP_DeleteCheck.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AP\AP_InsertCheck.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AP\AP_PostCheckToPayment.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AP\AP_PostPayment.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AR\AR_CalcFinCharges.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AR\AR_PostFinCharges.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AR\AR_PostReceipt.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AR\AR_AgingCurrent.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\AR\AR_DaysSalesOutstanding.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\CB\CB_PostJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_DecrementCounter.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_DeleteRegKey.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_DeleteRegValue.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_EnumRegKeys.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_EnumRegValues.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetDate.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_GetRights.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_IncrementCounter.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_InsertRegKey.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_SetRegValue.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_StrToken.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_TimeValue.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Co\Co_UpdateRegKey.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_OpenPicket.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_PostJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_PostMfg.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_PostMfgHelper.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_PostTransfer.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_PostWorkOrder.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_RecurseMaterials.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\IC\IC_UpdateInventory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\PO\PO_PostOrder.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\PO\PO_PostReceipt.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\PO\PO_PostVoucher.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\PR\PR_ClockInOut.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\PR\PR_PostCheckToPayment.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\PR\PR_PostPayment.sql");
                        //copy reports sprocs to the database
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APCashRequirements.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APCDDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APCDJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APCheckAuthorization.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APVendorSummary.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APVendTrialBalDet.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_APVoucherDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ARCRDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ARCRJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ARFCDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ARInvDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_AROpenReceipt.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_CBDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_CBJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_CBRegister.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_CMContactbyCategory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_Configuration.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLAllDetail.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLBSDetail.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLBSDetailRec.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLCFIndDetail.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLGetFilteredGLDetails.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLISDetail2Transactions.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLSummary.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLTBBegBal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_GLTBSummary.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PresidentsRpt.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICBillOfMaterials.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICCostAdjDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICInvDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICItemTransHistory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICItemSales.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICItemSalesSummary.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICItemSalesDetail.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICMfgDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICPORecDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICPORecTB.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICPriceList.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICSerializedItemHistory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICStockReorder.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICTransferHistory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_ICWorkOrderMaterials.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_POQuote.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_POStatusDetail.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_POVoucherDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PRChecks.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PRDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PRTimeCard.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PSReceiptReceipt.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PSReceipts.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_PSRegisterJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCPartsUsage.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCBillAccrualDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCBillingDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCCall.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCCallDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCCallExport.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCCBC.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCContractDetail.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCEquipWarrByCopies.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCPrevMainbyDate.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCServiceActivity.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SCInvoiceJournal.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SOFulfillDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_SOInvDist.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\rpt\rpt_UserRights.sql");
                        //Misc
                        AuDDL.Au_ExecSQLFile(strDirectory + @"SProcs\Misc\DGIEmitIt.sql");
                        // SC
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostCancel.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostDispatch.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostQAccrualToAccrual.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostQBillingToBilling.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_PostReport.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_VoidCancel.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_VoidDispatch.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_VoidReport.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_CopyToSCQReports.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_DeleteFromSCQReports.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SC\SC_GetCallsForDispatchConsole.sql");
                        // SO/IC
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_OpenPicket.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_PostFulfillment.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_PostInvoice.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_PostOrder.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_PostQuote.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_PostToICLedger.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_PostToICMoves.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_UpdateOrders.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\SO\SO_UpdatePickets.sql");
                        // Web
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_SOCalculateItemPrice.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_AccountHistory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_ARAging.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_SCInsertServiceCall.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_SORelatedItemsForItem.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_SOSalesOrderItems.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\WebUtil_GetWorkingTime.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_QuoteDetailItems.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_GetItemsByCategory.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_FindItems.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_CreateQuote.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\WebQuote_AddDetailLine.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_Procs.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Sprocs\Web\Web_Session.sql");
                        // These three web table scripts come from a Tables subfolder. They run
                        // after all procedure scripts, including the web procedures above.
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Tables\Web\WebARCustomerFeatures.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Tables\Web\WebARCustomersUsers.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"Tables\Web\WebFeatures.sql");
                        //Reporting data
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\GL.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\CB.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\PR.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\AP.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\AR.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\CM.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\IC.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\PO.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\SO.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\SC.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\PS.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\SA.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"ReportData\SYS.sql");
                        AuDDL.Au_ExecSQLFile(strDirectory + @"LdData.sql");
                    }
                    else
                    {
                        // A missing company DDL folder stops creation and, through the catch,
                        // drops the new database and its CoCompanies row.
                        throw new System.ApplicationException("DDL folder does not exist in " + strDirectory + ".");
                    }

                    //creation of company db is complete.. so, now let this connection execute our stored procedures
                    //correct DB user to execute the stored procedures
                    Core.CompanyDBUtils.CreateDBExecUser(cc.Database);
                    Core.CompanyDBUtils.CreateDBReadRole(cc.Database);
                    Core.CompanyDBUtils.CreateDBReadUser(cc.Database, Common.SqlReadUserName);
                    Core.CompanyDBUtils.CreateDBReadUser(cc.Database, "readonly");

                    //plug this into a global variable for common::GetRegValue()
                    Common.Company = strCompanyID;
                    Common.CompanyDatabase = cc.Database;

                    // create admin rights for all secured objs in the CompanyDB
                    strSQL =
                        @"INSERT INTO CoGroupRights (GroupID, SecuredObjectID, Rights, CreatorID, UpdatorID) ";
                    strSQL +=
                        @"SELECT 'Admins', SecuredObjectID, Rights, ";
                    strSQL = strSQL + Basic.SQLQuotedString(strEmployeeID) + ",";
                    strSQL = strSQL + Basic.SQLQuotedString(strEmployeeID) + " ";
                    strSQL +=
                        @"FROM CoSecuredObjects";
                    Connection.Execute(strSQL);

                    //-----==== create version number under path System
                    nProgramVersionKey = Core.InsertRegKey(0, "System");
                    // The version string comes from the running executable's version, built with
                    // the argument 3, and is stored as the Version value under the System key.
                    string sProgramVersion = Common.ExecutingAppVersionString(3);
                    Core.SetRegValueString(nProgramVersionKey, string.Empty, "Version", sProgramVersion);

                    //-----==== create DB for configuration keys
                    nConfigKey = Core.InsertRegKey(0, "Config");
                    //create the configuration registry values
                    //---- create company name values
                    Core.SetRegValueString(nConfigKey, string.Empty, "CompanyName", cc.Company.CompanyName);

                    //---- create G/L config key and values
                    Core.InsertRegKey(nConfigKey, "G/L");
                    // PostYear is taken from the G/L post period's Year. Unlike SetNewDBDefaults,
                    // this code writes no PostYearFlag.
                    GLLibrary.GL_SetPeriods(nConfigKey, "G/L", "PostPeriods", cc.GLPostPeriods);
                    GLLibrary.GL_SetPeriod(nConfigKey, "G/L", "PostPeriod", cc.GLPostPeriod);
                    Core.SetRegValueInt(nConfigKey, "G/L", "PostYear", cc.GLPostPeriod.Year);

                    //---- create C/CB config key and values
                    Core.InsertRegKey(nConfigKey, "C/B");
                    GLLibrary.GL_SetPeriod(nConfigKey, "C/B", "PostPeriod", cc.CBPostPeriod);

                    //---- create C/CM config key and values
                    Core.InsertRegKey(nConfigKey, "C/M");

                    //---- create P/R config key and values
                    Core.InsertRegKey(nConfigKey, "P/R");

                    //---- create A/P config key and values
                    Core.InsertRegKey(nConfigKey, "A/P");
                    GLLibrary.GL_SetPeriod(nConfigKey, "A/P", "PostPeriod", cc.APPostPeriod);

                    //---- create A/R config key and values
                    Core.InsertRegKey(nConfigKey, "A/R");
                    GLLibrary.GL_SetPeriod(nConfigKey, "A/R", "PostPeriod", cc.ARPostPeriod);

                    //---- create I/C config key and values
                    Core.InsertRegKey(nConfigKey, "I/C");
                    Core.SetRegValueString(nConfigKey, "I/C", "CostMethod", cc.ICCostMethod);
                    GLLibrary.GL_SetPeriod(nConfigKey, "I/C", "PostPeriod", cc.ICPostPeriod);

                    //---- create P/R config key and values
                    Core.InsertRegKey(nConfigKey, "P/R");
                    GLLibrary.GL_SetPeriod(nConfigKey, "P/R", "PostPeriod", cc.PRPostPeriod);

                    //---- create P/O config key and values
                    Core.InsertRegKey(nConfigKey, "P/O");

                    //---- create S/O config key and values
                    Core.InsertRegKey(nConfigKey, "S/O");

                    //---- create S/C config key and values
                    Core.InsertRegKey(nConfigKey, "S/C");

                    //---- create P/S config key and values
                    Core.InsertRegKey(nConfigKey, "P/S");

                    //---- create Users key
                    // Create the directory path that drives the employee list
                    Core.InsertRegKey(0, "Users");

                    // The post-creation script runs last, after the registry values exist, and is
                    // not checked for existence first.
                    AuDDL.Au_ExecSQLFile(strDirectory + "CoPostCompanyCreate.sql");
                }

                //update company db controls in the CoSystem database
                statement = new SQLStatement();
                statement.Reset("CoSystem..CoCompanies");
                statement.addInt("DBTypeID", iDBTypeID);
                statement.Where.Append("CompanyID = [@CompanyID]");
                statement.Where.addString("@CompanyID", strCompanyID);
                Connection.ExecuteStatement(statement, SQLStatement.StatementType.Update, false);
                statement = null;

                returnConnection = ci;
                return returnConnection;
            }
            catch
            {
                // Cleanup happens only for a failure after CreateDatabase. The connection leaves
                // the company database, DropDatabase is called with true as its second argument,
                // and the CoCompanies row is deleted. That DELETE matches no row if the failure
                // came before the INSERT.
                if (bCreatedCompanyDatabase)
                {
                    //move back to the system database
                    Connection.ChangeDatabase(Common.SystemDatabaseName);
                    //drop the database
                    DG.DB.Utils.General.DropDatabase(cc.Database, true);
                    //remove the company reference
                    strSQL = "DELETE CoSystem.dbo.CoCompanies WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID);
                    Connection.Execute(strSQL);
                }

                // A bare throw rethrows the original exception with its stack trace. If the
                // cleanup itself throws, that exception replaces it.
                throw;
            }
            finally
            {
                //again, get the CoSystem database
                Connection.ChangeDatabase(Common.SystemDatabaseName);
            }
        }

        /// <summary>
        /// Overload that takes iDBTypeID before the configuration. It always builds a full company
        /// by passing false for bCreateSkeletonCompany.
        /// </summary>
        public CoConnectionInstance CreateCompany(
            string strServer,
            string strCompanyID,
            int iDBTypeID,
            CoCompanyConfig cc)
        {
            return CreateCompany(strServer, strCompanyID, cc, iDBTypeID, false);
        }

        /// <summary>
        /// Sets a database to the SIMPLE recovery model, under which SQL Server reuses log space
        /// after checkpoints and log backups are not possible. The database name goes through
        /// PrepareStringSQL and is bound as a prepared string into the ALTER DATABASE text.
        /// </summary>
        private void SetDBOptions(string sDatabase)
        {
            SQLString sqlString = new SQLString();
            sqlString.Append(@"ALTER DATABASE [@Database] SET [@Option] [@Value]");
            sqlString.ResetParams();
            sqlString.addPreparedString("@Database", Basic.PrepareStringSQL(sDatabase));
            sqlString.addPreparedString("@Option", "RECOVERY");
            sqlString.addPreparedString("@Value", "SIMPLE");
            // recovery model will be dependent on whether we have Full or Standard versions of SQL Server
            Connection.ExecuteSQLString(sqlString);
        }

        /// <summary>
        /// Drops a company's database, then removes its rights, registry values and CoCompanies row
        /// from the system database. The database name is read from the company's CoCompanies row,
        /// and an unknown CompanyID throws before anything is dropped.
        /// </summary>
        public void DropCompany(string strCompanyID)
        {
            Results rs = null;
            string DBName = string.Empty;
            if (Connection.GetResults("SELECT DBName FROM CoSystem..CoCompanies WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID), out rs))
            {
                DBName = rs.FieldValueString("DBName");
            }
            else
            {
                throw new System.ApplicationException("Company " + strCompanyID + " does not exist.");
            }

            Connection.CloseResults(rs);

            // The database is dropped before any row is deleted. If the drop throws, the company
            // stays registered and the call can be repeated.
            DG.DB.Utils.General.DropDatabase(DBName);

            string strSQL = string.Empty;
            // Errors from these three deletes are swallowed, so the CoCompanies row below is still
            // removed.
            try
            {
                //delete any user rights records for this company
                strSQL = "DELETE FROM CoSystem..CoUserRights WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID);
                Connection.Execute(strSQL);
                strSQL = "DELETE FROM CoSystem..CoGroupRights WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID);
                Connection.Execute(strSQL);
                //delete company reg values
                strSQL = "DELETE FROM CoSystem..CoCompanyRegValues WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID);
                Connection.Execute(strSQL);
            }
            catch
            {
            }
            // Kept in its own try block so it runs whatever happened to the deletes above. A
            // failure here is swallowed too, so once the database is dropped the method returns
            // normally.
            try
            {
                //delete the company recorde from CoCompanies
                strSQL = "DELETE FROM CoSystem..CoCompanies WHERE CompanyID = " + Basic.SQLQuotedString(strCompanyID);
                Connection.Execute(strSQL);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Logs into the application through Core.EALogin, passing all of the caller's arguments.
        /// Only when the login succeeds does it initialize the shared CoConnection instance. Both
        /// branches return the login result unchanged, and profileName defaults to an empty string.
        /// </summary>
        public bool OpenConnection(string sSQLServer, string sCompanyID, string sAppUserID, string sAppUserPassword, int iApplicationID, int lForcedUserLeaseID, string sDGServer, int iDGServerPort, int lBranchID, string profileName = "")
        {

            bool returnOpenConnection = Core.EALogin(sSQLServer, sCompanyID, sAppUserID, sAppUserPassword, iApplicationID, lForcedUserLeaseID, sDGServer, iDGServerPort, lBranchID, profileName);

            if (returnOpenConnection)
            {
                CoConnection.Instance.InitOpen();
                return returnOpenConnection;
            }
            else
            {
                return returnOpenConnection;
            }
        }

        /// <summary>
        /// Shuts down through Core first, then tells the shared CoConnection instance to close.
        /// This is the reverse of the order in OpenConnection.
        /// </summary>
        public void CloseConnection()
        {
            Core.EAShutDown();
            CoConnection.Instance.InitClose();
        }

        /// <summary>
        /// Reads ProductVersion with xp_msver on the current connection and parses only its first
        /// character, so "9.00.1399" gives 9. It opens and closes no connection of its own.
        /// </summary>
        int GetSQLMajorVersion()
        {
            string strSQL;
            string sTemp;
            Results rs = null;

            strSQL = @"xp_msver 'ProductVersion'";
            if (Connection.GetResults(strSQL, out rs))
            {
                //as indicated in the xp_msver docs - character_value should be NULL, 
                //but we have seen empty strings as well
                sTemp = rs.FieldValueString("Character_Value");
            }
            else
            {
                sTemp = "Unknown";
            }
            Connection.CloseResults(rs);

            // Math.Min keeps Substring from throwing on an empty value, which then fails TryParse
            // and gives 0. The text Unknown, used when no row comes back, also gives 0, because U
            // is not a digit.
            string sMajorVersion = sTemp.Substring(0, Math.Min(sTemp.Length, 1));

            int Result = 0;
            if (int.TryParse(sMajorVersion, out Result))
            {
                return Result;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Opens its own connection to master and reads the server version into the three ref
        /// parameters. It returns the version text, with " MSDE" added for Desktop Engine servers,
        /// then checks the login's server roles. The finally block closes the shared connection on
        /// every exit, including when the rights check throws.
        /// </summary>
        public string GetSQLVersion(
            string strServer,
            ref int nVerMajor,
            ref int nVerMinor,
            ref int nVerBuild
            )
        {
            string returnGetSQLVersion = string.Empty;
            string strSQL = string.Empty;
            string strValue = string.Empty;
            Results rs = null;
            Connection.OpenConnection(strServer, Common.MasterDatabaseName, "UseWA", string.Empty, Common.ExecutingAppName);

            try
            {
                strSQL = "xp_msver 'ProductVersion'";

                if (Connection.GetResults(strSQL, out rs))
                {
                    //as indicated in the xp_msver docs - character_value should be NULL, 
                    //but we have seen empty strings as well
                    strValue = rs.FieldValueString("Character_Value");
                }
                else
                {
                    strValue = "Unknown";
                }
                Connection.CloseResults(rs);

                var s = string.Empty;
                var sVer = "";
                var Pos = 0;
                int Result = 0;

                // Example: "8.00.2039" gives major 8, then sVer "00.2039" gives minor 0, then
                // build 2039. When the value is Unknown, all three ref parameters keep whatever
                // the caller passed in.
                if (strValue != "Unknown")
                {
                    s = strValue;
                    Pos = strValue.IndexOf('.');
                    // With no dot, sVer stays empty, so the minor version is left unchanged. The
                    // build becomes 0, because an empty string fails TryParse.
                    if (Pos > 0)
                    {
                        s = s.Substring(0, Pos);
                        if (int.TryParse(s, out Result))
                        {
                            nVerMajor = Result;
                        }
                        else
                        {
                            nVerMajor = 0;
                        }
                        sVer = strValue.Substring(Pos + 1, strValue.Length - (Pos + 1));
                    }

                    s = sVer;
                    Pos = s.IndexOf('.');
                    if (Pos > 0)
                    {
                        s = s.Substring(0, Pos);
                        if (int.TryParse(s, out Result))
                        {
                            nVerMinor = Result;
                        }
                        else
                        {
                            nVerMinor = 0;
                        }
                        sVer = sVer.Substring(Pos + 1, sVer.Length - (Pos + 1));
                    }

                    s = sVer;
                    if (int.TryParse(s, out Result))
                    {
                        nVerBuild = Result;
                    }
                    else
                    {
                        nVerBuild = 0;
                    }
                }

                //MSDE handling
                strSQL = "SELECT @@Version AS VersionData";
                // @@Version holds the full server description. Both sides are upper-cased, so
                // Desktop Engine is matched without regard to case, and a match adds the MSDE
                // suffix to the returned text.
                if (Connection.GetResults(strSQL, out rs))
                {
                    strValue += (rs.FieldValueString("VersionData").ToUpper().IndexOf("Desktop Engine".ToUpper())) >= 0 ? " MSDE" : "";
                }

                Connection.CloseResults(rs);
                // The rights check after this runs once the ref parameters are filled, so they
                // hold the version even when it throws InsufficientRightsException.
                returnGetSQLVersion = strValue;

                //check sql rights
                CheckSQLRights();
            }
            finally
            {
                Connection.CloseConnection();
            }

            return returnGetSQLVersion;
        }

        //the logged in user must have these minimum rights or SQL server cannot be initialized (eg. Administrator user)
        private bool CheckSQLRights()
        {
            string strSQL = string.Empty;

            Results rs = null;

            // The query returns ServerRole 1 only when the login belongs to all four fixed server
            // roles: sysadmin, dbcreator, serveradmin and securityadmin. Any other value throws
            // InsufficientRightsException, while a query that returns no row throws nothing.
            strSQL = "if (IS_SRVROLEMEMBER('sysadmin') = 1 AND IS_SRVROLEMEMBER('dbcreator') = 1 AND IS_SRVROLEMEMBER('serveradmin') = 1 AND IS_SRVROLEMEMBER('securityadmin') = 1) (SELECT 1 AS ServerRole) ELSE (SELECT 0 AS ServerRole)";
            if (Connection.GetResults(strSQL, out rs))
            {
                if (rs.FieldValueInt("ServerRole") != 1)
                {
                    throw new InsufficientRightsException("You don't have sufficient rights to the SQL server for e-admin to operate.  Please log in as the windows administrator.");
                }
            }

            Connection.CloseResults(rs);

            // The check reports only through the exception, and GetSQLVersion does not read this
            // return value.
            return false;
        }

        /// <summary>
        /// Returns whether master lists a database named CoSystem. It uses a connection it opens to
        /// master and closes in the finally block whatever the outcome.
        /// </summary>
        public bool Initialized(string strServer)
        {
            string strSQL = string.Empty;
            Results rs = null;
            bool bInitialized = false;
            Connection.OpenConnection(strServer, Common.MasterDatabaseName, "UseWA", string.Empty, Common.ExecutingAppName);

            try
            {
                strSQL = "SELECT 1 FROM Master..sysdatabases WHERE name = 'CoSystem'";
                bInitialized = Connection.GetResults(strSQL, out rs);
                Connection.CloseResults(rs);
            }
            finally
            {
                Connection.CloseConnection();
            }

            return bInitialized;
        }

        /// <summary>
        /// Counts the rows with a non-null CompanyID in CoSystem..CoCompanies, because
        /// COUNT(column) skips NULLs. It returns 0 when no CoSystem database exists, and it opens
        /// and closes its own connection to master.
        /// </summary>
        public int CompanyCount(string strServer)
        {
            string strSQL = string.Empty;
            Results rs = null;
            int nCount = 0;
            Connection.OpenConnection(strServer, Common.MasterDatabaseName, "UseWA", string.Empty, Common.ExecutingAppName);

            try
            {
                //if the CoSystem table does not exist - return 0 as the count
                strSQL = "SELECT 1 FROM Master..sysdatabases WHERE name = 'CoSystem'";
                // CoSystem is checked first because the three-part name in the count query would
                // raise an error if that database did not exist, so an uninitialized server simply
                // gives 0.
                if (Connection.GetResults(strSQL, out rs))
                {
                    Connection.CloseResults(rs);
                    //count the companies
                    strSQL = "SELECT CompanyCount=COUNT(CompanyID) FROM CoSystem..CoCompanies";
                    if (Connection.GetResults(strSQL, out rs))
                    {
                        nCount = rs.FieldValueInt("CompanyCount");
                    }
                    Connection.CloseResults(rs);
                }
                else
                {
                    nCount = 0;
                }

                Connection.CloseResults(rs);
            }
            finally
            {
                Connection.CloseConnection();
            }

            return nCount;
        }

    }
}
