/*
 * Runs a first-start setup against the SQL server named in appSettings "DG.DB.Server", then a
 * round trip through the business layer. Each setup call is wrapped in a raw Connection to the
 * master database that is closed right after it. The division is saved only after
 * engine.OpenConnection succeeds, and engine.CloseConnection ends that session. Main returns 1
 * when login fails and 0 otherwise.
 */
using System;
using System.Configuration;
using DG.DB;
using DG.EA.BL;
using DG.Utils;
using Env = DG.Environment.Common;

// The host's part: creates the server's system database and a company through CoEngine when
// they are missing, logs in, saves and loads a GL division, and prints what it read back.
static class Program {
    const string COMPANY = "DEMO";

    static int Main() {
        string server = ConfigurationManager.AppSettings["DG.DB.Server"];
        var engine = new CoEngine();

        if (!engine.Initialized(server)) {
            Connection.OpenConnection(server, Env.MasterDatabaseName, "UseWA", string.Empty, Env.ExecutingAppName);
            string dataFile = string.Empty, logFile = string.Empty;
            // dataFile and logFile start empty and are passed by ref, so the engine can hand back
            // the file paths it used.
            engine.InitializeSQLServer(server, ref dataFile, 10, ref logFile, 5);
            Connection.CloseConnection();
            Console.WriteLine("Initialized the server's system database.");
        }
        if (engine.CompanyCount(server) == 0) {
            CoCompanyConfig cc = engine.CreateCompanyConfig();
            cc.Database = "DEMODB";
            cc.Company.CompanyName = "Demo Company";
            // Adds twelve period names in calendar order, such as "January 1" through "December
            // 1".
            foreach (string month in new[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" })
                cc.GLPostPeriods.Add(month + " 1");
            int year = DateTime.Today.Year;
            // Every module's posting period is set to the current year and month and left open for
            // past and future dates.
            foreach (CoGLPeriod p in new[] { cc.GLPostPeriod, cc.CBPostPeriod, cc.APPostPeriod, cc.ARPostPeriod, cc.ICPostPeriod, cc.PRPostPeriod }) {
                p.Year = year; p.Period = DateTime.Today.Month; p.AllowPast = true; p.AllowFuture = true;
            }
            cc.ICCostMethod = "A";
            cc.HomeCountry = Consts.Countries.US;
            Connection.OpenConnection(server, Env.MasterDatabaseName, "UseWA", string.Empty, Env.ExecutingAppName);
            engine.CreateCompany(server, COMPANY, 0, cc);
            Connection.CloseConnection();
            Env.CompanyDatabase = cc.Database;
            engine.SetNewCountryDefaults(server, cc);
            Connection.CloseConnection();
            Console.WriteLine("Created company " + COMPANY + ".");
        }

        if (!engine.OpenConnection(server, COMPANY, "Admin", string.Empty, 0, 0, string.Empty, 0, 0)) {
            Console.WriteLine("Login failed.");
            return 1;
        }
        Console.WriteLine("Logged in to " + Env.Company + " as " + Env.AppUserName + ".");

        // The number comes from the clock, so a run at 14:05:09 uses "D140509" and runs in
        // different seconds do not collide.
        string number = "D" + DateTime.Now.ToString("HHmmss");
        var division = new CoGLDivision { DivisionNumber = number, DivisionName = "Division " + number };
        int id = division.Save();
        var loaded = new CoGLDivision();
        // The ID is looked up again by number, so the printed line tests that lookup next to the
        // id that Save returned.
        loaded.Load(CoGLDivision.GetIDForNumber(number));
        Console.WriteLine("Division " + id + ": " + loaded.DivisionNumber + " - " + loaded.DivisionName + (loaded.Active ? " (active)" : ""));

        engine.CloseConnection();
        return 0;
    }
}
