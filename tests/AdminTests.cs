using System;
using System.IO;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using Xunit;
using Env = DG.Environment.Common;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class AdminTests {
        readonly CompanyFixture fixture;
        public AdminTests(CompanyFixture f) { fixture = f; }

        [Fact]
        public void SecondCompanyCreatedSetAndDropped() {
            CoEngine engine = fixture.Engine;
            Assert.True(engine.Initialized(fixture.Server));
            int before = engine.CompanyCount(fixture.Server);
            try {
                CoCompanyConfig cc = CompanyFixture.NewConfig("TDROPDB");
                fixture.OpenMaster();
                engine.CreateCompany(fixture.Server, "TDROP", 0, cc);
                Connection.CloseConnection();
                Assert.Equal(before + 1, engine.CompanyCount(fixture.Server));

                cc.GLPostPeriod.Year = 2031; cc.ICCostMethod = "F";
                engine.SetNewDBDefaults(fixture.Server, "TDROP", cc);
                Assert.Equal(2031, Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.GL, "PostYear"));
                Assert.Equal("F", Core.GetRegValueEZString(Core.REG_SUBKEY_ENUM.IC, "CostMethod"));
                Connection.CloseConnection();

                fixture.OpenMaster();
                engine.DropCompany("TDROP");
                Connection.CloseConnection();
                Assert.Equal(before, engine.CompanyCount(fixture.Server));
                Assert.False(File.Exists(Path.Combine(fixture.Server, "TDROPDB.db")));

                int major = 0, minor = 0, build = 0;
                Assert.NotEmpty(engine.GetSQLVersion(fixture.Server, ref major, ref minor, ref build));
                Assert.True(major > 0);
            } finally {
                fixture.Login();
            }
        }

        [Fact]
        public void ServerTerminated() {
            string server = Path.Combine(Path.GetTempPath(), "dgea-term-" + Guid.NewGuid().ToString("N"));
            var engine = new CoEngine();
            try {
                Connection.OpenConnection(server, Env.MasterDatabaseName, "UseWA", string.Empty, Env.ExecutingAppName);
                string dataFile = string.Empty, logFile = string.Empty;
                engine.InitializeSQLServer(server, ref dataFile, 10, ref logFile, 5);
                Assert.Throws<Exception>(() => engine.TerminateSQLServer(server));
                Connection.ChangeDatabase(Env.MasterDatabaseName);
                engine.TerminateSQLServer(server);
                Connection.CloseConnection();
                Assert.False(engine.Initialized(server));
                Assert.Equal(0, engine.CompanyCount(server));
            } finally {
                try { Directory.Delete(server, true); } catch (IOException) { }
                fixture.Login();
            }
        }

        [Fact]
        public void LogOutAndIn() {
            try {
                fixture.Engine.CloseConnection();
                Assert.Equal(string.Empty, Env.AppUserName);
                Assert.False(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "Admin", "wrong", 0, 0, string.Empty, 0, 0));
                Assert.Throws<InformationalException>(() => fixture.Engine.OpenConnection(fixture.Server, "NOSUCH", "Admin", string.Empty, 0, 0, string.Empty, 0, 0));
            } finally {
                fixture.Login();
            }
            Assert.Equal(("Admin", "TEST", "TESTDB"), (Env.AppUserName, Env.Company, Env.CompanyDatabase));
            Assert.True(Env.LeaseID > 0);
            Assert.Same(CoConnection.Instance, CoDBUtilities.cocn);
            Assert.NotEqual(0, CoDBUtilities.cocn.GL.Branches.DefaultBranchID);
        }
    }
}
