/*
 * Exercises company administration against a shared CompanyFixture: creating, configuring and
 * dropping company databases, initializing and terminating a separate server directory, logging
 * out and in, users, groups, rights and templates, registry values and counters, password rules
 * and time-zone conversion. Tests that close the connection, open the master database or log in as
 * another user call fixture.Login in a finally block, so the next test again runs as Admin on
 * company TEST. Several tests delete the registry values or rows they add and clear caches, so
 * cached readers see the change and later tests see the defaults.
 */
using System;
using System.IO;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using Consts = DG.Utils.Consts;
using Xunit;
using Env = DG.Environment.Common;

namespace DG.EA.Tests {
    /// <summary>
    /// Joining the Company collection makes xUnit share one CompanyFixture with the other classes
    /// in it and run them one at a time, since they all change the same server and login state.
    /// </summary>
    [Collection("Company")]
    public class AdminTests {
        readonly CompanyFixture fixture;
        /// <summary>
        /// xUnit passes in the collection's single fixture instance, which holds the server path,
        /// the engine and the login helpers.
        /// </summary>
        public AdminTests(CompanyFixture f) { fixture = f; }

        [Fact]
        public void SecondCompanyCreatedSetAndDropped() {
            CoEngine engine = fixture.Engine;
            Assert.True(engine.Initialized(fixture.Server));
            // The count is taken at the start and compared after both drops, so companies left by
            // other tests do not affect the result.
            int before = engine.CompanyCount(fixture.Server);
            try {
                CoCompanyConfig cc = CompanyFixture.NewConfig("TDROPDB");
                // Each CreateCompany in this test runs with the master database open, and the
                // connection is closed before the company count is read.
                fixture.OpenMaster();
                engine.CreateCompany(fixture.Server, "TDROP", 0, cc);
                Connection.CloseConnection();
                Assert.Equal(before + 1, engine.CompanyCount(fixture.Server));

                // The post year 2031 and cost method "F" set on the config just before are
                // expected to come back from the GL and IC registry subkeys after
                // SetNewDBDefaults.
                cc.GLPostPeriod.Year = 2031; cc.ICCostMethod = "F";
                engine.SetNewDBDefaults(fixture.Server, "TDROP", cc);
                Assert.Equal(2031, Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.GL, "PostYear"));
                Assert.Equal("F", Core.GetRegValueEZString(Core.REG_SUBKEY_ENUM.IC, "CostMethod"));
                Connection.CloseConnection();
                // With the home country set to UK, country defaults are expected to give the tax
                // flags 2, 1 and 0 and store the country as its integer enum value under Config.
                cc.HomeCountry = Consts.Countries.UK;
                engine.SetNewCountryDefaults(fixture.Server, cc);
                Assert.Equal((2, 1, 0), (Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SH, "ReconcileAndAdjustTaxCalculations"),
                    Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SH, "RequireTaxCodes"), Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SH, "EnableTaxExemptions")));
                Assert.Equal((int)Consts.Countries.UK, Core.GetRegValue(0, "Config", "CompanyCountry"));
                var foreign = new CoUser();
                // LoadForeign reads user Admin from the TDROPDB database rather than the current
                // company, where it is named Administrator and belongs to group Admins.
                foreign.LoadForeign("Admin", "TDROPDB");
                Assert.Equal(("Administrator", "Admins"), (foreign.UserName, foreign.Groups[0].GroupID));
                CoGroup admins = CoConnection.Instance.GetForeignGroup("Admins", "TDROPDB");
                // The new company's Admins group is expected to hold one permission per row of
                // that company's CoSecuredObjects table, counted through the TDROPDB.. prefix.
                Assert.Equal(("Administrators", Connection.GetSingleDBValueInt("COUNT(*)", "TDROPDB..CoSecuredObjects", "1 = 1")), (admins.Description, admins.Permissions.Count));
                Connection.CloseConnection();

                fixture.OpenMaster();
                // This overload takes the config second, then 2 and true; the asserts show it
                // records DBTypeID 2 in CoSystem..CoCompanies and creates no CoUsers table in
                // TSKELDB, unlike the full company TDROPDB.
                engine.CreateCompany(fixture.Server, "TSKEL", CompanyFixture.NewConfig("TSKELDB"), 2, true);
                Assert.Equal(2, Connection.GetSingleDBValueInt("DBTypeID", "CoSystem..CoCompanies", "CompanyID = 'TSKEL'"));
                Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "TSKELDB..sysobjects", "name = 'CoUsers'"));
                Assert.Equal(1, Connection.GetSingleDBValueNZInt("COUNT(*)", "TDROPDB..sysobjects", "name = 'CoUsers'"));
                // Dropping both companies brings the count back to its start value and removes the
                // TDROPDB.db file from the server directory.
                engine.DropCompany("TSKEL");
                engine.DropCompany("TDROP");
                Connection.CloseConnection();
                Assert.Equal(before, engine.CompanyCount(fixture.Server));
                Assert.False(File.Exists(Path.Combine(fixture.Server, "TDROPDB.db")));

                int major = 0, minor = 0, build = 0;
                // GetSQLVersion returns non-empty text and fills major, minor and build by
                // reference; only major is checked.
                Assert.NotEmpty(engine.GetSQLVersion(fixture.Server, ref major, ref minor, ref build));
                Assert.True(major > 0);
            } finally {
                // Restores the Admin session whatever this test left open, even when an assert
                // above fails.
                fixture.Login();
            }
        }

        [Fact]
        public void ServerTerminated() {
            string server = Path.Combine(Path.GetTempPath(), "dgea-term-" + Guid.NewGuid().ToString("N"));
            var engine = new CoEngine();
            try {
                // The connection to the new directory's master database is opened before
                // InitializeSQLServer runs against it.
                Connection.OpenConnection(server, Env.MasterDatabaseName, "UseWA", string.Empty, Env.ExecutingAppName);
                string dataFile = string.Empty, logFile = string.Empty;
                engine.InitializeSQLServer(server, ref dataFile, 10, ref logFile, 5);
                // A second initialization of the same server is expected to throw
                // FatalInformationalException.
                Assert.Throws<FatalInformationalException>(() => engine.InitializeSQLServer(server, ref dataFile, 10, ref logFile, 5));
                Assert.True(engine.SQLServerIsInitialized());
                Connection.ChangeDatabase(Env.SystemDatabaseName);
                // Assert.Throws<Exception> passes only when exactly System.Exception is thrown,
                // not a subclass; termination is expected to fail while the system database is
                // current and succeed once the connection is back on master.
                Assert.Throws<Exception>(() => engine.TerminateSQLServer(server));
                Connection.ChangeDatabase(Env.MasterDatabaseName);
                engine.TerminateSQLServer(server);
                Connection.CloseConnection();
                // After termination the directory no longer counts as initialized and reports no
                // companies.
                Assert.False(engine.Initialized(server));
                Assert.Equal(0, engine.CompanyCount(server));
            } finally {
                // Deleting the directory is best effort: an IOException, such as a file still held
                // open, is swallowed so fixture.Login still runs.
                try { Directory.Delete(server, true); } catch (IOException) { }
                fixture.Login();
            }
        }

        [Fact]
        public void LogOutAndIn() {
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SC, "DelayCodeResponseHours", 2);
            CoDBUtilities.ClearCache();
            Assert.Equal(2, CoDBUtilities.ClientRegistry.DelayCodeResponseHours);
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SC, "DelayCodeResponseHours", 4);
            try {
                // Closing the engine connection is expected to empty Env.AppUserName.
                fixture.Engine.CloseConnection();
                Assert.Equal(string.Empty, Env.AppUserName);
                // A wrong password makes OpenConnection return false, while an unknown company
                // throws InformationalException instead.
                Assert.False(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "Admin", "wrong", 0, 0, string.Empty, 0, 0));
                Assert.Throws<InformationalException>(() => fixture.Engine.OpenConnection(fixture.Server, "NOSUCH", "Admin", string.Empty, 0, 0, string.Empty, 0, 0));
            } finally {
                fixture.Login();
            }
            // After Login the environment holds Admin on TEST with database TESTDB and a positive
            // lease id, CoDBUtilities.cocn is the same object as CoConnection.Instance, and the
            // default branch is loaded.
            Assert.Equal(("Admin", "TEST", "TESTDB"), (Env.AppUserName, Env.Company, Env.CompanyDatabase));
            Assert.True(Env.LeaseID > 0);
            Assert.Same(CoConnection.Instance, CoDBUtilities.cocn);
            Assert.NotEqual(0, CoDBUtilities.cocn.GL.Branches.DefaultBranchID);
            Assert.Equal(4, CoDBUtilities.ClientRegistry.DelayCodeResponseHours);
            // Removes the hours value and clears the cache so later tests read the default again.
            Core.DeleteRegValue(0, Core.GetRegSubKeyText(Core.REG_SUBKEY_ENUM.SC), "DelayCodeResponseHours");
            CoDBUtilities.ClearCache();
        }
        [Fact]
        public void UsersGroupsAndRights() {
            // Rights are bit flags, so combinations such as SELECT | INSERT are built with bitwise
            // or.
            const int SELECT = (int)Core.CO_RIGHTS_ENUM.CO_SELECT, INSERT = (int)Core.CO_RIGHTS_ENUM.CO_INSERT, UPDATE = (int)Core.CO_RIGHTS_ENUM.CO_UPDATE;
            CoConnectionInstance cn = CoConnection.Instance;
            CoGroup g = cn.CreateGroup();
            g.Description = "Clerks"; g.Active = true;
            CoPermission p = g.CreatePermission();
            p.SecuredObjectID = "TMDeviceTypes"; p.Rights = SELECT | INSERT;
            g.Permissions.Add(p);
            cn.InsertGroup("CLERKS", g);

            var u = new CoUser { UserID = "clerk1", UserName = "Clerk One", Active = true, RequireStrongPassword = false };
            u.PasswordSetAndValidate("pw1");
            u.Groups.Add(new CoGroupType { GroupID = "CLERKS", GroupType = "U" });
            u.Permissions.Add(new CoPermission { SecuredObjectID = "TMDeviceTypes", Denials = INSERT });
            CoLists.Co_InsertUser(u);

            var loaded = new CoUser();
            loaded.Load("clerk1");
            Assert.Equal(("Clerk One", true, "CLERKS", INSERT), (loaded.UserName, loaded.Active, loaded.Groups[0].GroupID, loaded.Permissions[0].Denials));
            CoGroup read = cn.GetGroup("CLERKS");
            // The group read back lists clerk1 among its users, although the membership was added
            // through the user.
            Assert.Equal(("Clerks", "clerk1", SELECT | INSERT), (read.Description, read.Users[0], read.Permissions[0].Rights));

            Assert.True(Core.HasRights("TMDeviceTypes", Core.CO_RIGHTS_ENUM.CO_SELECT, "clerk1"));
            Assert.Throws<InsufficientRightsException>(() => Core.CheckRights("TMDeviceTypes", Core.CO_RIGHTS_ENUM.CO_INSERT, "clerk1"));
            Assert.Throws<InsufficientRightsException>(() => Core.CheckRights("TMDeviceTypes", Core.CO_RIGHTS_ENUM.CO_UPDATE, "clerk1"));
            // After the group's rights become SELECT | UPDATE, the UPDATE check passes right after
            // UpdateGroup with no cache clear in between.
            read.Permissions[0].Rights = SELECT | UPDATE;
            cn.UpdateGroup("CLERKS", read);
            Core.CheckRights("TMDeviceTypes", Core.CO_RIGHTS_ENUM.CO_UPDATE, "clerk1");

            try {
                Assert.False(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "clerk1", "pw2", 0, 0, string.Empty, 0, 0));
                Assert.True(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "clerk1", "pw1", 0, 0, string.Empty, 0, 0));
                // Inside the clerk1 session the INSERT denial is expected to block adding a device
                // type through the business layer as well.
                Assert.Throws<InsufficientRightsException>(() => CoConnection.Instance.TM.InsertDeviceType(new CoTMDeviceType { Description = "Pager" }));
            } finally {
                fixture.Login();
            }

            CoTemplate t = cn.CreateTemplate();
            t.Description = "Clerk rights"; t.Active = true;
            t.Permissions.Add(new CoPermission { SecuredObjectID = "CMContacts", Rights = SELECT });
            string name = "ClerkT";
            // The name is passed by ref, and every later template call uses whatever
            // InsertTemplate leaves in it.
            cn.InsertTemplate(ref name, t);
            CoTemplate tr = cn.GetTemplate(name);
            Assert.Equal((true, "Clerk rights", SELECT), (tr.UserDefined, tr.Description, tr.Permissions[0].Rights));
            tr.Permissions[0].Rights = SELECT | UPDATE;
            cn.UpdateTemplate(ref name, tr);
            Assert.Equal(SELECT | UPDATE, cn.GetTemplate(name).Permissions[0].Rights);
            cn.DeleteTemplate(name);
            Assert.Throws<ApplicationException>(() => cn.GetTemplate(name));

            // Deleting the built-in Admins group is refused, while CLERKS can be deleted; clerk1
            // then loses SELECT because it came only from that group, though the user itself
            // remains.
            Assert.Throws<InformationalException>(() => cn.DeleteGroup("Admins"));
            cn.DeleteGroup("CLERKS");
            Assert.Throws<ApplicationException>(() => cn.GetGroup("CLERKS"));
            Assert.False(Core.HasRights("TMDeviceTypes", Core.CO_RIGHTS_ENUM.CO_SELECT, "clerk1"));
        }
        [Fact]
        public void RegistryValuesCountersAndClientSettings() {
            // The backslash separates key levels, so "T/T" is one key name with a slash in it, as
            // the GetRegKeyID lookup of Config\T/T followed by subkey Sub shows.
            Core.SetRegValueString(0, @"Config\T/T\Sub", "Name", "Value one");
            Core.SetRegValueInt(0, @"Config\T/T\Sub", "Count", 42);
            Assert.Equal("Value one", Core.GetRegValue(0, @"Config\T/T\Sub", "Name"));
            Assert.Equal(42, Core.GetRegValue(0, @"Config\T/T\Sub", "Count"));
            // Reading the int 42 with the REG_SZ data type is expected to give its text "42".
            Assert.Equal("42", Core.GetRegValue(Core.GetRegKeyID(0, @"Config\T/T"), "Sub", "Count", (int)Core.REG_DATATYPE.REG_SZ));
            // A missing key gives id -1, and a value under a missing key reads as null.
            Assert.Equal(-1, Core.GetRegKeyID(0, @"Config\T/T\None"));
            Assert.Null(Core.GetRegValue(0, @"Config\T/T\None", "Name"));
            Core.DeleteRegValue(0, @"Config\T/T\Sub", "Name");
            Assert.Null(Core.GetRegValue(0, @"Config\T/T\Sub", "Name"));

            var when = new DateTime(2030, 5, 6, 7, 8, 9);
            Core.SetRegValueEZDateTime(Core.REG_SUBKEY_ENUM.SH, "TestWhen", when);
            Assert.Equal(when, Core.NZGetRegValueEZDateTime(Core.REG_SUBKEY_ENUM.SH, "TestWhen"));
            Assert.Equal(0, Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SH, "TestMissing"));
            Assert.True(Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.SH, "ReconcileAndAdjustTaxCalculations"));

            // Branch filtering is expected to need both UseBranches = 1 and a CoUserBranches row
            // for the user, and shows only after Core.Cache.Clear; the list is parenthesized, e.g.
            // "(7)" for branch 7.
            int branchID = Connection.GetSingleDBValueInt("BranchID", "GLBranches", "MainBranch = 1");
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.GL, "UseBranches", 1);
            try {
                Assert.False(Core.FilterByBranches);
                Connection.Execute("INSERT INTO CoUserBranches (UserID, BranchID) VALUES ('Admin', " + branchID + ")");
                Core.Cache.Clear();
                Assert.True(Core.FilterByBranches);
                Assert.Equal("(" + branchID + ")", Core.Cache.BranchIDList);
            } finally {
                // The finally removes the row and resets UseBranches before clearing the cache, so
                // later tests run unfiltered.
                Connection.Execute("DELETE FROM CoUserBranches WHERE UserID = 'Admin'");
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.GL, "UseBranches", 0);
                Core.Cache.Clear();
            }

            // Each GetCounter call is expected to return one more than the previous one.
            int id = Core.GetCounter("TMDeviceTypes", "DeviceTypeID");
            Assert.Equal(id + 1, Core.GetCounter("TMDeviceTypes", "DeviceTypeID"));
            // GetRegCounterEZ returns the stored value and stores the next one with prefix and
            // zero padding kept: T0099 is returned first, then T0100; a missing counter gives "1",
            // then "2".
            Core.SetRegValueString(0, Core.GetRegSubKeyText(Core.REG_SUBKEY_ENUM.SO), "TestNumber", "T0099");
            Assert.Equal("T0099", Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "TestNumber"));
            Assert.Equal("T0100", Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "TestNumber"));
            Assert.Equal("1", Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "TestNew"));
            Assert.Equal("2", Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "TestNew"));

            CoConnectionInstance cn = CoConnection.Instance;
            cn.SetUserOption(@"Lists\Items", "Columns", "A,B");
            Assert.Equal("A,B", cn.GetUserOption(@"Lists\Items", "Columns", "none"));
            cn.DeleteUserOption(@"Lists\Items", "Columns");
            // After deletion GetUserOption falls back to the default passed in, here "none".
            Assert.Equal("none", cn.GetUserOption(@"Lists\Items", "Columns", "none"));

            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SC, "DelayCodeResponseHours", 3);
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.AR, "SetCustomerNumberReadOnly", 1);
            try {
                CoDBUtilities.ClearCache();
                CoClientRegistry reg = CoDBUtilities.ClientRegistry;
                // The stored 3 reads back as the double 3.0, and SetCustomerNumberReadOnly = 1 is
                // expected to turn EnableEditOfCustomerNumber off, the inverse flag.
                Assert.Equal((3.0, false, true), (reg.DelayCodeResponseHours, reg.EnableEditOfCustomerNumber, reg.ReconcileAndAdjustTaxCalculations));
            } finally {
                Core.DeleteRegValue(0, Core.GetRegSubKeyText(Core.REG_SUBKEY_ENUM.SC), "DelayCodeResponseHours");
                Core.DeleteRegValue(0, Core.GetRegSubKeyText(Core.REG_SUBKEY_ENUM.AR), "SetCustomerNumberReadOnly");
                CoDBUtilities.ClearCache();
            }
        }
        [Fact]
        public void CompanyErrorsLeaveNothingBehind() {
            CoEngine engine = fixture.Engine;
            int before = engine.CompanyCount(fixture.Server);
            try {
                fixture.OpenMaster();
                // Creating a company under the fixture's existing id throws InformationalException
                // before any TDUPDB.db file is written.
                Assert.Throws<InformationalException>(() => engine.CreateCompany(fixture.Server, CompanyFixture.COMPANY, 0, CompanyFixture.NewConfig("TDUPDB")));
                Assert.False(File.Exists(Path.Combine(fixture.Server, "TDUPDB.db")));
                CoCompanyConfig bad = CompanyFixture.NewConfig("TBADDB");
                bad.GLPostPeriod = null;
                // A config without GLPostPeriod must fail; ThrowsAny accepts any exception type,
                // including subclasses, and no TBADDB.db file may remain.
                Assert.ThrowsAny<Exception>(() => engine.CreateCompany(fixture.Server, "TBAD", 0, bad));
                Assert.False(File.Exists(Path.Combine(fixture.Server, "TBADDB.db")));
                Assert.Throws<ApplicationException>(() => engine.DropCompany("NOSUCH"));
                Connection.CloseConnection();
                Assert.Equal(before, engine.CompanyCount(fixture.Server));
            } finally {
                fixture.Login();
            }
        }

        [Fact]
        public void PasswordRulesAndUserUpdates() {
            var u = new CoUser { UserID = "pwuser", UserName = "Password user", Active = true, RequireStrongPassword = true };
            Assert.Throws<InformationalException>(() => u.PasswordValidate("Has space1!"));
            Assert.Throws<InformationalException>(() => u.PasswordValidate("weakpass"));
            u.PasswordSetAndValidate("Strong#Pass1");
            CoLists.Co_InsertUser(u);

            var l = new CoUser();
            l.Load("pwuser");
            Assert.Throws<InformationalException>(() => l.PasswordChangeAndValidate("Wrong#Pass1", "Other#Pass2"));
            Assert.Throws<InformationalException>(() => l.PasswordChangeAndValidate("Strong#Pass1", "Strong#Pass1"));
            l.PasswordChangeAndValidate("Strong#Pass1", "Other#Pass2");
            // An age limit of 30 days is expected to set the expiry to today plus 30 once the user
            // is updated, and joining Admins grants POST on GLAccounts.
            l.PasswordAgeLimitDays = 30;
            l.Groups.Add(new CoGroupType { GroupID = "Admins", GroupType = "U" });
            CoLists.Co_UpdateUser(l);
            var again = new CoUser();
            again.Load("pwuser");
            Assert.Equal((30, DateTime.Today.AddDays(30), "Admins"), (again.PasswordAgeLimitDays, again.PasswordExpirationDate.Date, again.Groups[0].GroupID));
            Assert.True(Core.HasRights("GLAccounts", Core.CO_RIGHTS_ENUM.CO_POST, "pwuser"));
            try {
                // Only the changed password is expected to open a session; the old one now fails.
                Assert.False(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "pwuser", "Strong#Pass1", 0, 0, string.Empty, 0, 0));
                Assert.True(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "pwuser", "Other#Pass2", 0, 0, string.Empty, 0, 0));
            } finally {
                fixture.Login();
            }

            // An inactive user cannot log in even with the right password, and changing Admin's
            // empty password stops the empty one from working.
            again.Active = false;
            CoLists.Co_UpdateUser(again);
            var admin = new CoUser();
            admin.Load("Admin");
            admin.PasswordChangeAndValidate("", "Admin#Pass1");
            CoLists.Co_UpdateUser(admin);
            try {
                Assert.False(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "pwuser", "Other#Pass2", 0, 0, string.Empty, 0, 0));
                Assert.False(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "Admin", "", 0, 0, string.Empty, 0, 0));
                Assert.True(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "Admin", "Admin#Pass1", 0, 0, string.Empty, 0, 0));
            } finally {
                // Removes the CoProtectedData row keyed Admin before fixture.Login, so the
                // password set above does not stay in place for the fixture's login.
                Connection.Execute("DELETE FROM CoProtectedData WHERE DataKey = 'Admin'");
                fixture.Login();
            }

            // Deleting Admin is refused, while pwuser is deleted; loading it then throws and it
            // keeps no rights.
            Assert.Throws<InformationalException>(() => CoLists.Co_DeleteUser("Admin"));
            CoLists.Co_DeleteUser("pwuser");
            Assert.Throws<InformationalException>(() => new CoUser().Load("pwuser"));
            Assert.False(Core.HasRights("GLAccounts", Core.CO_RIGHTS_ENUM.CO_SELECT, "pwuser"));
        }
        [Fact]
        public void TimeZoneConversions() {
            CoTimeZones zones = DG.Environment.eAutomate.TimeZones;
            // The server bias in hours is turned into minutes and raised by 180, with the same
            // value for standard and daylight time and no DST, so the zone is 3 hours ahead of the
            // server in any season; e.g. a server bias of -5 gives -300 + 180 = -120.
            int bias = (int)Math.Round(zones.ServerTimezoneBias() * 60) + 180;
            Connection.Execute("INSERT INTO ShTimeZoneCodes (DisplayName, StandardName, DaylightName, WindowsTZIndex, StandardBias, DaylightBias, UsesDST, TimeZoneTransitionID, Active, CreatorID, UpdatorID) " +
                "VALUES ('Test +3', 'Test Standard', 'Test Daylight', 0, " + bias + ", " + bias + ", 0, 0, 1, 'Admin', 'Admin')");
            int id = CoTimeZones.GetIDForNumber("Test Standard");
            var t = new DateTime(2030, 1, 15, 10, 0, 0);
            // With that zone, 10:00 in the database is 13:00 for the customer, and the reverse
            // conversion brings it back to 10:00.
            Assert.Equal(t.AddHours(3), zones.DBToCustomer(t, id));
            Assert.Equal(t, zones.CustomerToDB(t.AddHours(3), id));
            Assert.True(zones.SetCustomerZoneCodeID(id));
            // The offset is compared to 3 hours to 6 decimal places.
            Assert.Equal(3, zones.GetCurrentCustomerOffsetFromServer(), 6);
            // An unknown id throws in conversion and is refused by SetCustomerZoneCodeID, after
            // which no customer zone is set and the offset query throws exactly Exception.
            Assert.Throws<ApplicationException>(() => zones.DBToCustomer(t, id + 1000));
            Assert.False(zones.SetCustomerZoneCodeID(id + 1000));
            Assert.Throws<Exception>(() => zones.GetCurrentCustomerOffsetFromServer());
        }
    }
}
