/*
 * Builds a throwaway company once for the whole test collection and tears it down at the end. The
 * constructor opens the master database, initializes a new server folder, creates the company from
 * NewConfig, points the environment at its database, applies country defaults and logs in as
 * Admin. The connection is closed after creation and again after the defaults, so the login opens
 * the one the tests use.
 */
using System;
using System.IO;
using DG.DB;
using DG.EA.BL;
using DG.Utils;
using Xunit;
using Env = DG.Environment.Common;

// DG.DB holds one static connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DG.EA.Tests {
    /// <summary>
    /// Every test class marked with the Company collection shares the one CompanyFixture built for
    /// it, and xUnit disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("Company")]
    public class CompanyCollection : ICollectionFixture<CompanyFixture> { }

    /// <summary>
    /// The host's start, once for all tests: a new server folder, its system database and a
    /// company created through CoEngine, and the login of its Admin user.
    /// </summary>
    public class CompanyFixture : IDisposable {
        public const string COMPANY = "TEST";
        /// <summary>
        /// A new folder name under the temp path for each run, so runs cannot collide; Dispose
        /// deletes it.
        /// </summary>
        public readonly string Server = Path.Combine(Path.GetTempPath(), "dgea-tests-" + Guid.NewGuid().ToString("N"));
        public readonly CoEngine Engine = new CoEngine();

        public CompanyFixture() {
            OpenMaster();
            string dataFile = string.Empty, logFile = string.Empty;
            Engine.InitializeSQLServer(Server, ref dataFile, 10, ref logFile, 5);
            CoCompanyConfig cc = NewConfig("TESTDB");
            Engine.CreateCompany(Server, COMPANY, 0, cc);
            Connection.CloseConnection();
            Env.CompanyDatabase = cc.Database;
            Engine.SetNewCountryDefaults(Server, cc);
            Connection.CloseConnection();
            Login();
        }

        public void OpenMaster() => Connection.OpenConnection(Server, Env.MasterDatabaseName, "UseWA", string.Empty, Env.ExecutingAppName);

        public void Login() {
            // A failed login throws instead of returning false, so the fixture fails and no test
            // runs against a half-built company.
            if (!Engine.OpenConnection(Server, COMPANY, "Admin", string.Empty, 0, 0, string.Empty, 0, 0))
                throw new InvalidOperationException("Admin could not log in.");
        }

        /// <summary>The GL account of that number, inserted active when it does not exist yet.</summary>
        public static int Account(string number, int typeID) {
            // Returns the existing ID when the number is found, so repeated calls with one number
            // insert only one account, and typeID matters only for the insert.
            int id = CoGLAccount.GetIDForNumber(number);
            if (id != DG.DB.Utils.Basic.IDNull) return id;
            CoGLAccount a = CoConnection.Instance.GL.CreateAccount();
            a.AccountNumber = number; a.AccountName = "Account " + number; a.AccountTypeID = typeID; a.Active = true;
            return CoConnection.Instance.GL.InsertAccount(a);
        }

        public static CoCompanyConfig NewConfig(string database) {
            var cc = new CoCompanyConfig { Database = database, ICCostMethod = "A", HomeCountry = Consts.Countries.US };
            cc.Company.CompanyName = "Test Company " + database;
            // Twelve posting-period names, one per month, each the month name followed by " 1".
            foreach (string month in new[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" })
                cc.GLPostPeriods.Add(month + " 1");
            // Every module's post period opens on the current year and month with past and future
            // periods allowed.
            foreach (CoGLPeriod p in new[] { cc.GLPostPeriod, cc.CBPostPeriod, cc.APPostPeriod, cc.ARPostPeriod, cc.ICPostPeriod, cc.PRPostPeriod }) {
                p.Year = DateTime.Today.Year; p.Period = DateTime.Today.Month; p.AllowPast = true; p.AllowFuture = true;
            }
            return cc;
        }

        public void Dispose() {
            // Both connections are closed before the folder is deleted; an IOException from the
            // delete is swallowed and leaves the folder behind.
            Engine.CloseConnection();
            Connection.CloseConnection();
            try { Directory.Delete(Server, true); } catch (IOException) { }
        }
    }
}
