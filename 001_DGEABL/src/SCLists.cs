/*
 * Persists the service-call lookup and setup tables by building SQL and sending it through
 * Connection. These cover territories, technicians, bill codes with their linked labor, travel and
 * coverage codes, contract bill groups, equipment, billing cycles, overage tables and several
 * reason-code tables. Most write methods run inside a transaction: a flag is passed by ref to
 * BeginTrans and CommitTrans, and a finally block rolls back if the flag is still set. No method
 * here catches exceptions, so they reach the caller after that rollback. New IDs come from
 * Core.GetCounter, and bill code saves and deletes cascade into linked codes and the CurrentRev
 * revision flag.
 */
using System;
using System.Linq;

using System.Data;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Holds only static methods and no per-call state. Most insert and update methods read the
    /// current user from Common.AppUserName and write it into the creator and updater columns.
    /// </summary>
    internal class SCLists
    {
        private const string ME_NAME = "SCLists";

        /// <summary>
        /// Creates a territory row and returns its new TerritoryID. The ID is reserved from the
        /// counter after the transaction opens and is then written explicitly in the INSERT. Both
        /// audit columns get the current application user, and both dates come from the server's
        /// getdate(). If Execute throws, the exception leaves before the return, so callers never
        /// receive the initial 0 as a failure value.
        /// </summary>
        public static int SC_InsertTerritory(CoSCTerritory t)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertTerritory", ref fTrans);

                lID = Core.GetCounter("SCTerritories", "TerritoryID");

                strCmd = "INSERT INTO SCTerritories (TerritoryID, Territory, Description, Active,";
                strCmd += " CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(t.Territory) + ",";
                strCmd += Basic.SQLQuotedString(t.Description) + ",";
                // True is written as 1 in this insert, whereas SC_UpdateTerritory writes -1 to the
                // same column.
                strCmd += (t.Active ? 1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertTerritory", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertTerritory", fTrans);
            }

            return iID;
        }

        /// <summary>
        /// Overwrites the name, description and active flag of one territory and stamps the updater
        /// and LastUpdate. An ID that matches no row makes the UPDATE touch nothing.
        /// </summary>
        public static void SC_UpdateTerritory(int lTerritoryID, CoSCTerritory t)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateTerritory", ref fTrans);

                strCmd = "UPDATE SCTerritories SET ";
                strCmd += "Territory = " + Basic.SQLQuotedString(t.Territory) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(t.Description) + ",";
                // True is written as -1 here, unlike the 1 used by SC_InsertTerritory.
                strCmd += "Active = " + (t.Active ? -1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE TerritoryID = " + lTerritoryID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateTerritory", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateTerritory", fTrans);
            }
        }

        /// <summary>
        /// Removes one territory by ID inside its own transaction. Rows in other tables that refer
        /// to it are not touched here.
        /// </summary>
        public static void SC_DeleteTerritory(int lTerritoryID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteTerritory", ref fTrans);

                strCmd = "DELETE FROM SCTerritories WHERE TerritoryID = " + lTerritoryID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteTerritory", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteTerritory", fTrans);
            }
        }

        /// <summary>
        /// Removes one technician row by ID with the same transaction pattern as the territory
        /// delete, and clears nothing else first.
        /// </summary>
        public static void SC_DeleteTechnician(int lTechnicianID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteTechnician", ref fTrans);

                strCmd = "DELETE FROM SCTechnicians WHERE TechnicianID = " + lTechnicianID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteTechnician", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteTechnician", fTrans);
            }
        }

        /// <summary>
        /// Saves bc as a new bill code. A positive lRevOfBillCodeID makes the new row a revision of
        /// that existing bill code, and 0 makes a fresh code. Returns the new BillCodeID produced
        /// by SC_SaveBillCode.
        /// </summary>
        public static int SC_InsertBillCode(ref CoSCBillCode bc, int lRevOfBillCodeID)
        {
            return SC_SaveBillCode(bc, lRevOfBillCodeID, SQLStatement.StatementType.Insert);
        }
        /// <summary>
        /// Inserts or updates a bill code and everything attached to it in one transaction, and the
        /// order matters. First the ID is fixed, and revision siblings are renamed and demoted.
        /// Next the linked labor, travel and coverage codes are created or refreshed, and their IDs
        /// are assigned into bc. Then the bill code row is written, activity details are
        /// re-inserted and, for a new revision, unlocked contracts are moved onto it. Only Insert
        /// and Update are handled; any other Action leaves lID at 0.
        /// </summary>
        public static int SC_SaveBillCode(CoSCBillCode bc, int lRevOfBillCodeID, SQLStatement.StatementType Action)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            SQLStatement cmd = null;
            SQLString RevCmd = null;

            try
            {
                cmd = new SQLStatement();

                Connection.BeginTrans("SC_SaveBillCode", ref fTrans);

                // A new row takes its ID from the counter table. An update reuses the ID already
                // set on bc, which SC_UpdateBillCode assigns before calling.
                if (Action == SQLStatement.StatementType.Insert)
                {
                    lID = Core.GetCounter("SCBillCodes", "BillCodeID");
                }
                else if (Action == SQLStatement.StatementType.Update)
                {
                    lID = bc.BillCodeID;
                    // Existing activity details are deleted first because the loop near the end
                    // inserts one row per entry in bc.ActivityCodes. Without this delete, an
                    // update would duplicate every detail row.
                    cmd.Reset("SCBillCodeActivityDetails");
                    cmd.Where.Append("BillCodeID = [@BillCodeID]");
                    cmd.Where.addInt("@BillCodeID", lID);
                    Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete);
                }

                // Runs for every update and for inserts that create a revision. A plain insert
                // with lRevOfBillCodeID 0 skips all revision handling.
                if ((lRevOfBillCodeID > 0) || (Action == SQLStatement.StatementType.Update))
                {
                    // Update existing revisions to have the same billcode
                    RevCmd = new SQLString();
                    // Renames the whole family. Every row whose major equals the major of the row
                    // identified by @RevOfBillCodeID gets bc.BillCodeMajor as its major, and
                    // BillCode is rebuilt as major plus '-' plus minor unless the minor is '0'.
                    // Example: rows with major 'A' and minors '0' and '2', renamed to major 'B',
                    // end up with BillCode 'B' and 'B-2'.
                    RevCmd.Append("UPDATE SCBillCodes SET " +
                        " BillCode = " + Basic.SQLQuotedString(bc.BillCodeMajor) + " + CASE WHEN BillCodeMinor <> '0' THEN + '-' + BillCodeMinor ELSE '' END, " +
                        "BillCodeMajor = " + Basic.SQLQuotedString(bc.BillCodeMajor) + " WHERE BillCodeMajor = (SELECT BillCodeMajor FROM SCBillCodes WHERE BillCodeID = [@RevOfBillCodeID])");

                    // For a new revision, the family is found through the bill code being revised;
                    // on update, through the row itself. On insert the new row does not exist yet,
                    // so the rename does not reach it. On update the row is renamed now and then
                    // fully rewritten further down.
                    if (Action == SQLStatement.StatementType.Insert)
                    {
                        RevCmd.addInt("@RevOfBillCodeID", lRevOfBillCodeID);
                    }
                    else if (Action == SQLStatement.StatementType.Update)
                    {
                        RevCmd.addInt("@RevOfBillCodeID", lID);
                    }

                    Connection.ExecuteSQLString(RevCmd);
                    // Only a new revision demotes its siblings: every row already carrying the new
                    // major gets CurrentRev 0. The insert below then adds the new row with
                    // CurrentRev 1, leaving it as the single current revision. This must follow
                    // the rename, because it matches on bc.BillCodeMajor, which the siblings carry
                    // only after that statement.
                    if (Action == SQLStatement.StatementType.Insert)
                    {
                        // Update existing revisions to set them non-current
                        RevCmd.Reset();
                        RevCmd.Append("UPDATE SCBillCodes SET CurrentRev = 0 WHERE BillCodeMajor = [@BillCodeMajor]");
                        RevCmd.addString("@BillCodeMajor", bc.BillCodeMajor);
                        Connection.ExecuteSQLString(RevCmd);
                    }
                }

                // Linked per-bill-code codes are created or refreshed only for BillCodeType values
                // below 3. Other types are saved without touching labor, travel or coverage codes,
                // and whatever IDs bc already holds are written as they are.
                if (Action == SQLStatement.StatementType.Insert && bc.BillCodeType < 3)
                {
                    // Create individual codes for individual records
                    CoSCBillingLaborCode bLaborCode = new CoSCBillingLaborCode();
                    // The labor code copies the bill code's text and rates, appends ' Labor' to
                    // the description, and bills actual time with zero increment periods. Save
                    // returns the new ID, which is kept in bc so the bill code row written later
                    // references it.
                    bLaborCode.BillingLaborCode = bc.BillCode;
                    bLaborCode.Description = bc.Description + " Labor";
                    bLaborCode.LaborRate = bc.LaborRate;
                    bLaborCode.OvertimeRate = bc.OvertimeRate;
                    bLaborCode.MinimumPeriod = bc.MinHours;
                    bLaborCode.CombineHoursForBilling = true;	// Unlike Extended old version defaults to true for this
                    bLaborCode.IncrementalBillingOption = CoSCBillingLaborCode.IncrementalBillingOptions.BillActual;
                    bLaborCode.LaborIncrementPeriod = 0.0;
                    bLaborCode.LaborRoundingOption = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
                    bLaborCode.OvertimeIncrementPeriod = 0.0;
                    bLaborCode.OvertimeRoundingOption = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
                    bLaborCode.AggregateLabor = false;
                    bLaborCode.GroupLaborBy = CoSCBillingLaborCode.GroupLabor.None;
                    bLaborCode.Active = true;
                    bc.LaborCodeID = bLaborCode.Save();

                    CoSCBillingTravelCode bTravelCode = new CoSCBillingTravelCode();
                    // Travel follows the same pattern. Base, hourly and mileage rates come from
                    // bc, rounding is to the nearest increment, and the returned ID is kept in
                    // bc.TravelCodeID.
                    bTravelCode.BillingTravelCode = bc.BillCode;
                    bTravelCode.Description = bc.Description + " Travel";
                    bTravelCode.BaseRate = bc.TravelBase;
                    bTravelCode.HourlyRate = bc.TravelRate;
                    bTravelCode.MileageRate = bc.MileageRate;
                    bTravelCode.IncrementalBillingOption = CoSCBillingTravelCode.IncrementalBillingOptions.BillActual;
                    bTravelCode.TravelIncrementPeriod = 0.0;
                    bTravelCode.TravelRoundingOption = CoSCBillingTravelCode.IncrementalRoundingOption.Nearest;
                    bTravelCode.Active = true;
                    bc.TravelCodeID = bTravelCode.Save();

                    CoSCBillingCoverageCode c = new CoSCBillingCoverageCode();
                    // Two coverage codes are built from the same bill code, ObjectMode 1 for the
                    // parts one and ObjectMode 2 for the supply one, matching their descriptions.
                    // Init runs after the fields are set and before ServiceCodes is walked below.
                    c.ObjectMode = 1;
                    c.CoverageCode = bc.BillCode;
                    c.Description = bc.Description + " Parts Coverage";
                    c.Active = true;
                    c.Init();

                    CoSCBillingCoverageCode s = new CoSCBillingCoverageCode();
                    s.ObjectMode = 2;
                    s.CoverageCode = bc.BillCode;
                    s.Description = bc.Description + " Supply Coverage";
                    s.Active = true;
                    s.Init();

                    // Marks each included service code ID as covered. It looks first in the parts
                    // list and falls back to the supply list only when the parts list has no
                    // option with that ID. So an ID present in both lists is covered for parts
                    // only, and an ID in neither list is ignored. Example: with Includes [5, 9],
                    // parts holding 5 and supply holding 5 and 9, parts 5 and supply 9 are covered
                    // but supply 5 is not.
                    for (int i = 0; i < bc.Includes.Count; i++)
                    {
                        bool found = false;
                        foreach (CoSCBillingCoverageServiceCodes svcOption in c.ServiceCodes)
                        {
                            if (svcOption.ServiceCodeID == bc.Includes[i])
                            {
                                svcOption.IsCovered = true;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            foreach (CoSCBillingCoverageServiceCodes svcOption in s.ServiceCodes)
                            {
                                if (svcOption.ServiceCodeID == bc.Includes[i])
                                {
                                    svcOption.IsCovered = true;
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Both coverage codes are saved only after every include has been applied, and
                    // their new IDs go into bc for the bill code row.
                    bc.PartsCoverageCodeID = c.Save();
                    bc.SupplyCoverageCodeID = s.Save();

                }
                else if (Action == SQLStatement.StatementType.Update && bc.BillCodeType < 3)
                {
                    // Update individual codes
                    CoSCBillingLaborCode bLaborCode = new CoSCBillingLaborCode();
                    // An update reloads the linked labor code by the ID stored on bc and
                    // overwrites only its rates and billing options. Its code text and description
                    // keep the loaded values, so renaming a bill code does not rename its labor
                    // code here.
                    bLaborCode.Load(bc.LaborCodeID);
                    bLaborCode.LaborRate = bc.LaborRate;
                    bLaborCode.OvertimeRate = bc.OvertimeRate;
                    bLaborCode.MinimumPeriod = bc.MinHours;
                    // Set to false here, while the insert branch sets true, so re-saving an
                    // existing bill code changes this option on its labor code.
                    bLaborCode.CombineHoursForBilling = false;
                    bLaborCode.IncrementalBillingOption = CoSCBillingLaborCode.IncrementalBillingOptions.BillActual;
                    bLaborCode.LaborIncrementPeriod = 0.0;
                    bLaborCode.LaborRoundingOption = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
                    bLaborCode.OvertimeIncrementPeriod = 0.0;
                    bLaborCode.OvertimeRoundingOption = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
                    bLaborCode.AggregateLabor = false;
                    bLaborCode.GroupLaborBy = CoSCBillingLaborCode.GroupLabor.None;
                    bLaborCode.Active = true;
                    bc.LaborCodeID = bLaborCode.Save();

                    CoSCBillingTravelCode bTravelCode = new CoSCBillingTravelCode();
                    // The travel code is reloaded and its rates and rounding are overwritten. Its
                    // code and description keep their stored values.
                    bTravelCode.Load(bc.TravelCodeID);
                    bTravelCode.BaseRate = bc.TravelBase;
                    bTravelCode.HourlyRate = bc.TravelRate;
                    bTravelCode.MileageRate = bc.MileageRate;
                    bTravelCode.IncrementalBillingOption = CoSCBillingTravelCode.IncrementalBillingOptions.BillActual;
                    bTravelCode.TravelIncrementPeriod = 0.0;
                    bTravelCode.TravelRoundingOption = CoSCBillingTravelCode.IncrementalRoundingOption.Nearest;
                    bTravelCode.Active = true;
                    bc.TravelCodeID = bTravelCode.Save();

                    // The constructor argument selects parts (1) or supplies (2) before Load reads
                    // the stored coverage code by the ID kept on bc.
                    CoSCBillingCoverageCode c = new CoSCBillingCoverageCode(1);
                    c.Load(bc.PartsCoverageCodeID);

                    CoSCBillingCoverageCode s = new CoSCBillingCoverageCode(2);
                    s.Load(bc.SupplyCoverageCodeID);

                    // Clear all the existing covered services
                    foreach (CoSCBillingCoverageServiceCodes svcOption in c.ServiceCodes)
                    {
                        // Each parts option is reset to allowed and not covered, then covered
                        // again only if its ID is in bc.Includes, so dropping an ID from Includes
                        // uncovers it on save. Unlike the insert branch, an ID that appears in
                        // both lists ends up covered in both parts and supplies.
                        svcOption.IsAllowed = true;
                        svcOption.IsCovered = false;
                        for (int i = 0; i < bc.Includes.Count; i++)
                        {
                            if (svcOption.ServiceCodeID == bc.Includes[i])
                            {
                                svcOption.IsCovered = true;
                                break;
                            }
                        }
                    }
                    // Runs the same reset-and-mark pass over the supply options, independently of
                    // what the parts pass matched.
                    foreach (CoSCBillingCoverageServiceCodes svcOption in s.ServiceCodes)
                    {
                        svcOption.IsAllowed = true;
                        svcOption.IsCovered = false;
                        for (int i = 0; i < bc.Includes.Count; i++)
                        {
                            if (svcOption.ServiceCodeID == bc.Includes[i])
                            {
                                svcOption.IsCovered = true;
                                break;
                            }
                        }
                    }

                    // Saving returns the coverage IDs, which are assigned back to bc so the bill
                    // code row below stores them.
                    bc.PartsCoverageCodeID = c.Save();
                    bc.SupplyCoverageCodeID = s.Save();
                }

                // The statement object used earlier for the detail delete is reset to the bill
                // code table. The column list that follows is shared by insert and update.
                cmd.Reset("SCBillCodes");

                cmd.addString("BillCode", bc.BillCode);
                cmd.addInt("BillCodeType", ((int)bc.BillCodeType));
                cmd.addString("BillCodeMajor", bc.BillCodeMajor);
                cmd.addString("BillCodeMinor", bc.BillCodeMinor);
                cmd.addInt("BillingAccountCodeID", (int)bc.BillingAccountCodeID);
                cmd.addString("Description", bc.Description);
                cmd.addZNInt("LaborCodeID", bc.LaborCodeID);
                cmd.addZNInt("TravelCodeID", bc.TravelCodeID);
                cmd.addZNInt("PartsCoverageCodeID", bc.PartsCoverageCodeID);
                cmd.addZNInt("SupplyCoverageCodeID", bc.SupplyCoverageCodeID);
                cmd.addCurrency("LaborRate", bc.LaborRate);
                cmd.addCurrency("OvertimeRate", bc.OvertimeRate); // Currently Extended uses %OT rate field for this
                cmd.addDouble("MinHours", bc.MinHours);
                cmd.addCurrency("TravelBase", bc.TravelBase);
                cmd.addCurrency("TravelRate", bc.TravelRate);
                cmd.addCurrency("MileageRate", bc.MileageRate);
                cmd.addBool("Active", bc.Active);
                cmd.addString("UpdatorID", Common.AppUserName);

                // Only an insert sets the key, the creator and CurrentRev 1. Together with the
                // demotion above, that leaves the new row as its family's current revision.
                if (Action == SQLStatement.StatementType.Insert)
                {
                    cmd.addInt("BillCodeID", lID);
                    cmd.addInt("CurrentRev", 1);
                    cmd.addString("CreatorID", Common.AppUserName);

                    Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Insert, false);
                }
                else if (Action == SQLStatement.StatementType.Update)
                {
                    // An update keeps the stored creator and CurrentRev, stamps LastUpdate from
                    // the server clock and limits the statement to this BillCodeID.
                    cmd.addPreparedString("LastUpdate", "GETDATE()");
                    cmd.Where.Append("BillCodeID =[@BillCodeID]");
                    cmd.Where.addInt("@BillCodeID", lID);

                    Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Update);
                }

                // Writes one SCBillCodeActivityDetails row per activity code, each with its own
                // labor and overtime rates. Because an update deleted the old details first, the
                // table ends up matching bc.ActivityCodes exactly. An empty list leaves the bill
                // code with no details.
                for (int i = 0; i < bc.ActivityCodes.Count; i++)
                {
                    cmd.Reset("SCBillCodeActivityDetails");
                    cmd.addInt("BillCodeID", lID);
                    cmd.addInt("ActivityCodeID", bc.ActivityCodes[i].ActivityCodeID);
                    cmd.addCurrency("LaborRate", bc.ActivityCodes[i].LaborRate);
                    cmd.addCurrency("OvertimeRate", bc.ActivityCodes[i].OvertimeRate);
                    cmd.addString("CreatorID", Common.AppUserName);
                    cmd.addString("UpdatorID", Common.AppUserName);
                    cmd.addPreparedString("CreateDate", "GETDATE()");
                    cmd.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Insert, false);
                }

                // Contracts still pointing at the revised bill code move to the new revision, but
                // only where LockBillCode is 0. RevCmd is not null here because the same
                // lRevOfBillCodeID > 0 test made the revision block above create it.
                if (Action == SQLStatement.StatementType.Insert && (lRevOfBillCodeID > 0))
                {
                    // Update any contracts not using the current billcode to move tickets to new billcode
                    RevCmd.Reset();
                    RevCmd.Append("UPDATE SCContracts SET BillCodeID = [@BillCodeID] WHERE BillCodeID = [@RevOfBillCodeID] AND LockBillCode = 0");
                    RevCmd.addInt("@BillCodeID", lID);
                    RevCmd.addInt("@RevOfBillCodeID", lRevOfBillCodeID);
                    Connection.ExecuteSQLString(RevCmd);
                }

                // The ID is copied for return before the commit. If CommitTrans throws, the caller
                // gets the exception instead of this value.
                iID = lID;

                Connection.CommitTrans("SC_SaveBillCode", ref fTrans);

                cmd = null;
                RevCmd = null;
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_SaveBillCode", fTrans);
            }

            return iID;
        }

        /// <summary>
        /// Saves bc as an update of lBillCodeID. BillCodeID is assigned first because the update
        /// branch of SC_SaveBillCode reads it from bc. The revision argument is 0, yet the family
        /// rename still runs, since every update enters that block. The returned ID is discarded.
        /// </summary>
        public static void SC_UpdateBillCode(int lBillCodeID, ref CoSCBillCode bc)
        {
            bc.BillCodeID = lBillCodeID;
            SC_SaveBillCode(bc, 0, SQLStatement.StatementType.Update);
        }

        /// <summary>
        /// Deletes one bill code and its activity details. It also deletes any linked labor,
        /// travel, parts or supply coverage code that no other bill code uses. Finally it marks the
        /// highest remaining minor of the same major as the current revision. All lookups run
        /// before the bill code row is deleted, because afterwards neither the major nor the usage
        /// counts could be read.
        /// </summary>
        public static void SC_DeleteBillCode(int lBillCodeID)
        {
            bool fTrans = false;
            string BillCodeMajor = String.Empty, strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteBillCode", ref fTrans);

                Results rs = null;
                SQLString cmd = null;
                cmd = new SQLString();
                cmd.Append("SELECT BillCodeMajor FROM SCBillCodes WHERE BillCodeID = [@BillCodeID]");
                cmd.addInt("@BillCodeID", lBillCodeID);

                // The major is read first so the CurrentRev repair at the end can find the
                // remaining siblings. An unknown ID leaves it as an empty string.
                if (Connection.ExecuteSQLStringWithRs(cmd, out rs))
                {
                    BillCodeMajor = rs.FieldValueString("BillCodeMajor");
                }
                else
                {
                    BillCodeMajor = "";
                }

                Connection.CloseResults(rs);
                rs = null;

                // Get linked codes
                int lLaborCodeID = Connection.GetSingleDBValueNZInt("\r\nSELECT bc.LaborCodeID\r\nFROM SCBillCodes bc\r\nINNER JOIN (\r\n\tSELECT LaborCodeID \r\n\tFROM SCBillCodes \r\n\tGROUP BY LaborCodeID \r\n\tHAVING COUNT(*) = 1) der ON der.LaborCodeID = bc.LaborCodeID\r\nWHERE bc.BillCodeID = " + lBillCodeID.ToString());
                // Each of the four linked-code queries returns the bill code's linked ID only when
                // exactly one SCBillCodes row references it. The derived table keeps only IDs with
                // COUNT(*) = 1, and after the join that single row can only be this bill code. A
                // code shared with another bill code yields no row and is left in place. Example:
                // if labor code 40 is used by bill codes 7 and 8, deleting 7 keeps 40.
                int lTravelCodeID = Connection.GetSingleDBValueNZInt("\r\nSELECT bc.TravelCodeID\r\nFROM SCBillCodes bc\r\nINNER JOIN (\r\n\tSELECT TravelCodeID \r\n\tFROM SCBillCodes \r\n\tGROUP BY TravelCodeID \r\n\tHAVING COUNT(*) = 1) der ON der.TravelCodeID = bc.TravelCodeID\r\nWHERE bc.BillCodeID = " + lBillCodeID.ToString());
                int lPartsCoverageCodeID = Connection.GetSingleDBValueNZInt("\r\nSELECT bc.PartsCoverageCodeID\r\nFROM SCBillCodes bc\r\nINNER JOIN (\r\n\tSELECT PartsCoverageCodeID \r\n\tFROM SCBillCodes \r\n\tGROUP BY PartsCoverageCodeID \r\n\tHAVING COUNT(*) = 1) der ON der.PartsCoverageCodeID = bc.PartsCoverageCodeID\r\nWHERE bc.BillCodeID = " + lBillCodeID.ToString());
                int lSupplyCoverageCodeID = Connection.GetSingleDBValueNZInt("\r\nSELECT bc.SupplyCoverageCodeID\r\nFROM SCBillCodes bc\r\nINNER JOIN (\r\n\tSELECT SupplyCoverageCodeID \r\n\tFROM SCBillCodes \r\n\tGROUP BY SupplyCoverageCodeID \r\n\tHAVING COUNT(*) = 1) der ON der.SupplyCoverageCodeID = bc.SupplyCoverageCodeID\r\nWHERE bc.BillCodeID = " + lBillCodeID.ToString());

                // Delete extended info
                SQLStatement stmt = new SQLStatement();

                // Child detail rows are removed before the bill code row itself.
                stmt.Reset("SCBillCodeActivityDetails");
                stmt.Where.Append("BillCodeID = [@BillCodeID]");
                stmt.Where.addInt("@BillCodeID", lBillCodeID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete, false);

                stmt.Reset("SCBillCodes");
                stmt.Where.Append("BillCodeID = [@BillCodeID]");
                stmt.Where.addInt("@BillCodeID", lBillCodeID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete, false);

                stmt = null;

                // Delete linked codes
                if (lLaborCodeID > Basic.IDNull)
                {
                    // Linked codes are deleted only when their ID is above Basic.IDNull. Each call
                    // runs its own BeginTrans and CommitTrans on Connection while this method's
                    // transaction is still open.
                    SC_DeleteBillingLaborCode(lLaborCodeID);
                }
                if (lTravelCodeID > Basic.IDNull)
                {
                    SC_DeleteBillingTravelCode(lTravelCodeID);
                }
                if (lPartsCoverageCodeID > Basic.IDNull)
                {
                    SC_DeleteBillingPartsCoverageCode(lPartsCoverageCodeID);
                }
                if (lSupplyCoverageCodeID > Basic.IDNull)
                {
                    SC_DeleteBillingSupplyCoverageCode(lSupplyCoverageCodeID);
                }

                // Re-marks as current the row holding the greatest BillCodeMinor among rows with
                // the same major, so deleting the current revision promotes the next one. Other
                // rows are not reset to 0 here. Example: with minors '0', '1' and '2', deleting
                // '2' leaves '1' marked current.
                cmd.Reset();
                cmd.Append("UPDATE bc SET bc.CurrentRev = 1 FROM SCBillCodes bc INNER JOIN " +
                    "( SELECT BillCodeMajor, MAX(BillCodeMinor) [BillCodeMinor] " +
                    "From SCBillCodes " +
                    "WHERE BillCodeMajor = [@BillCodeMajor] GROUP BY BillCodeMajor ) d " +
                    "on bc.BillCodeMajor = d.BillCodeMajor AND bc.BillCodeMinor = d.BillCodeMinor ");
                cmd.addString("@BillCodeMajor", BillCodeMajor);
                Connection.ExecuteSQLString(cmd);
                cmd = null;

                Connection.CommitTrans("SC_DeleteBillCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteBillCode", fTrans);
            }
        }

        /// <summary>
        /// Deletes one labor code and its override rows, with lBillCodeID matched against
        /// BillingLaborCodeID. It then marks the highest remaining minor of the same labor major as
        /// current. SC_DeleteBillCode calls it for labor codes that no other bill code shares.
        /// </summary>
        public static void SC_DeleteBillingLaborCode(int lBillCodeID)
        {
            bool fTrans = false;
            string BillCodeMajor = String.Empty, strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteBillingLaborCode", ref fTrans);

                Results rs = null;
                SQLString cmd = null;
                cmd = new SQLString();
                // The major is read before the delete so the CurrentRev repair can target the
                // family. It is empty when the ID is unknown.
                cmd.Append("SELECT BillingLaborCodeMajor FROM SCBillingLaborCodes WHERE BillingLaborCodeID = [@BillingLaborCodeID]");
                cmd.addInt("@BillingLaborCodeID", lBillCodeID);

                if (Connection.ExecuteSQLStringWithRs(cmd, out rs))
                {
                    BillCodeMajor = rs.FieldValueString("BillingLaborCodeMajor");
                }
                else
                {
                    BillCodeMajor = "";
                }

                Connection.CloseResults(rs);
                rs = null;

                // Delete extended info
                SQLStatement stmt = null;
                stmt = new SQLStatement();

                // Override rows are removed before the labor code row they belong to.
                stmt.Reset("SCBillingLaborCodeOverrides");
                stmt.Where.Append("BillingLaborCodeID = [@BillingLaborCodeID]");
                stmt.Where.addInt("@BillingLaborCodeID", lBillCodeID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete, false);

                stmt.Reset("SCBillingLaborCodes");
                stmt.Where.Append("BillingLaborCodeID = [@BillingLaborCodeID]");
                stmt.Where.addInt("@BillingLaborCodeID", lBillCodeID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete, false);

                stmt = null;

                cmd.Reset();
                // Applies the same promotion rule as for bill codes: the greatest
                // BillingLaborCodeMinor within the major gets CurrentRev 1, and other rows keep
                // their flag.
                cmd.Append("UPDATE bc SET bc.CurrentRev = 1 FROM SCBillingLaborCodes bc INNER JOIN " +
                    "( SELECT BillingLaborCodeMajor, MAX(BillingLaborCodeMinor) [BillingLaborCodeMinor] " +
                    "From SCBillingLaborCodes " +
                    "WHERE BillingLaborCodeMajor = [@BillingLaborCodeMajor] GROUP BY BillingLaborCodeMajor ) d " +
                    "on bc.BillingLaborCodeMajor = d.BillingLaborCodeMajor AND bc.BillingLaborCodeMinor = d.BillingLaborCodeMinor ");
                cmd.addString("@BillingLaborCodeMajor", BillCodeMajor);

                Connection.ExecuteSQLString(cmd);
                cmd = null;

                Connection.CommitTrans("SC_DeleteBillingLaborCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteBillingLaborCode", fTrans);
            }
        }

        /// <summary>
        /// Deletes one travel code, matched on BillingTravelCodeID, and repairs CurrentRev on its
        /// family. Unlike the labor code delete, no child table is cleared first.
        /// </summary>
        public static void SC_DeleteBillingTravelCode(int lBillCodeID)
        {
            bool fTrans = false;
            string BillCodeMajor = String.Empty, strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteBillingTravelCode", ref fTrans);

                Results rs = null;
                SQLString cmd = null;
                cmd = new SQLString();
                cmd.Append("SELECT BillingTravelCodeMajor FROM SCBillingTravelCodes WHERE BillingTravelCodeID = [@BillingTravelCodeID]");
                cmd.addInt("@BillingTravelCodeID", lBillCodeID);

                if (Connection.ExecuteSQLStringWithRs(cmd, out rs))
                {
                    BillCodeMajor = rs.FieldValueString("BillingTravelCodeMajor");
                }
                else
                {
                    BillCodeMajor = "";
                }

                Connection.CloseResults(rs);
                rs = null;

                // Delete extended info
                SQLStatement stmt = null;
                stmt = new SQLStatement();

                stmt.Reset("SCBillingTravelCodes");
                stmt.Where.Append("BillingTravelCodeID = [@BillingTravelCodeID]");
                stmt.Where.addInt("@BillingTravelCodeID", lBillCodeID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete, false);

                stmt = null;

                cmd.Reset();
                // Promotes the greatest remaining BillingTravelCodeMinor of the same major to
                // current revision.
                cmd.Append("UPDATE bc SET bc.CurrentRev = 1 FROM SCBillingTravelCodes bc INNER JOIN " +
                    "( SELECT BillingTravelCodeMajor, MAX(BillingTravelCodeMinor) [BillingTravelCodeMinor] " +
                    "From SCBillingTravelCodes " +
                    "WHERE BillingTravelCodeMajor = [@BillingTravelCodeMajor] GROUP BY BillingTravelCodeMajor ) d " +
                    "on bc.BillingTravelCodeMajor = d.BillingTravelCodeMajor AND bc.BillingTravelCodeMinor = d.BillingTravelCodeMinor ");
                cmd.addString("@BillingTravelCodeMajor", BillCodeMajor);
                Connection.ExecuteSQLString(cmd);
                cmd = null;

                Connection.CommitTrans("SC_DeleteBillingTravelCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteBillingTravelCode", fTrans);
            }
        }

        /// <summary>
        /// Deletes a parts coverage code together with its item exceptions and service code options
        /// in one transaction. No revision repair follows, unlike the labor and travel deletes.
        /// </summary>
        public static void SC_DeleteBillingPartsCoverageCode(int lBillCodeID)
        {
            bool fTrans = false;
            string BillCodeMajor = String.Empty, strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteBillingPartsCoverageCode", ref fTrans);

                SQLStatement cmd = null;
                cmd = new SQLStatement();

                // Item exception and service code option rows reference PartsCoverageCodeID, so
                // they are removed before the coverage code row.
                cmd.Reset("SCBillingPartsCoverageCodeItemExceptions");
                cmd.Where.Append("PartsCoverageCodeID = [@PartsCoverageCodeID]");
                cmd.Where.addInt("@PartsCoverageCodeID", lBillCodeID);
                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete, false);

                cmd.Reset("SCBillingPartsCoverageCodeServiceCodeOptions");
                cmd.Where.Append("PartsCoverageCodeID = [@PartsCoverageCodeID]");
                cmd.Where.addInt("@PartsCoverageCodeID", lBillCodeID);
                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete, false);

                cmd.Reset("SCBillingPartsCoverageCodes");
                cmd.Where.Append("PartsCoverageCodeID = [@PartsCoverageCodeID]");
                cmd.Where.addInt("@PartsCoverageCodeID", lBillCodeID);
                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete, false);

                cmd = null;

                Connection.CommitTrans("SC_DeleteBillingPartsCoverageCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteBillingPartsCoverageCode", fTrans);
            }
        }

        /// <summary>
        /// Supply counterpart of the parts coverage delete. It clears item exceptions and service
        /// code options, then the coverage code row, in that order.
        /// </summary>
        public static void SC_DeleteBillingSupplyCoverageCode(int lBillCodeID)
        {
            bool fTrans = false;
            string BillCodeMajor = String.Empty, strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteBillingSupplyCoverageCode", ref fTrans);

                SQLStatement cmd = null;
                cmd = new SQLStatement();

                cmd.Reset("SCBillingSupplyCoverageCodeItemExceptions");
                cmd.Where.Append("SupplyCoverageCodeID = [@SupplyCoverageCodeID]");
                cmd.Where.addInt("@SupplyCoverageCodeID", lBillCodeID);
                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete, false);

                cmd.Reset("SCBillingSupplyCoverageCodeServiceCodeOptions");
                cmd.Where.Append("SupplyCoverageCodeID = [@SupplyCoverageCodeID]");
                cmd.Where.addInt("@SupplyCoverageCodeID", lBillCodeID);
                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete, false);

                cmd.Reset("SCBillingSupplyCoverageCodes");
                cmd.Where.Append("SupplyCoverageCodeID = [@SupplyCoverageCodeID]");
                cmd.Where.addInt("@SupplyCoverageCodeID", lBillCodeID);
                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Delete, false);

                cmd = null;

                Connection.CommitTrans("SC_DeleteBillingSupplyCoverageCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteBillingSupplyCoverageCode", fTrans);
            }
        }

        /// <summary>
        /// Inserts a contract bill group plus a matching list-dialog filter and returns the new
        /// GroupID. The ID is read from the counter before anything is written. No transaction
        /// wraps the two inserts, so if the second fails the group row remains.
        /// </summary>
        public static int SC_InsertContractBillGroup(CoSCContractBillGroup bg)
        {
            int iID = 0;
            string strCmd = String.Empty, strSafeName = String.Empty;

            iID = Core.GetCounter("SCContractBillGroups", "GroupID");

            strCmd = "INSERT INTO SCContractBillGroups (GroupID, BillGroup, Description, Active, CreatorID, UpdatorID) VALUES (";
            strCmd += iID.ToString() + ",";
            strCmd += Basic.SQLQuotedString(bg.BillGroup) + ",";
            strCmd += Basic.SQLQuotedString(bg.Description) + ",";
            strCmd += (bg.Active ? -1 : 0).ToString() + ",";
            strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
            strCmd += Basic.SQLQuotedString(Common.AppUserName) + ")";

            Connection.Execute(strCmd);

            // add a listview filter
            strSafeName = bg.BillGroup.Replace("'", "''");
            // The group name is embedded by hand inside literals, so single quotes are doubled
            // first; for example North's becomes North''s. The filter is named '<group> Billing
            // Group' under dialog type SC_CONTRACTSBILL. Its FilterString is a WHERE clause on
            // bg.billgroup using LIKE with the name followed by %, with ~ around the pattern. A
            // null BillGroup throws at Replace after the group row is already inserted.
            strCmd = "INSERT INTO ListDialogFilters (DialogType, FilterName, FilterString, Complex) VALUES (";
            strCmd += "'SC_CONTRACTSBILL', '" + strSafeName + " Billing Group', 'WHERE (bg.billgroup LIKE ~" + strSafeName + "%~)', 1)";
            Connection.Execute(strCmd);

            return iID;
        }

        /// <summary>
        /// Renames a bill group and keeps its list-dialog filter in step. The filter named after
        /// the current name is deleted, the row is updated, and a filter for the new name is
        /// inserted. The delete must come first, because its subquery reads the old BillGroup, and
        /// after the update it would find the new name instead. No transaction spans the three
        /// statements.
        /// </summary>
        public static void SC_UpdateContractBillGroup(int lGroupID, CoSCContractBillGroup bg)
        {
            string strCmd = String.Empty, strSafeName = String.Empty;

            // Kill the old listview filter
            strCmd = "DELETE FROM ListDialogFilters WHERE DialogType='SC_CONTRACTSBILL' AND FilterName=(SELECT MAX(billgroup) FROM SCContractBillGroups WHERE GroupID= " + lGroupID.ToString() + ") + ' Billing Group'";
            // MAX(billgroup) reduces the lookup to one scalar. For an unknown GroupID it is NULL,
            // and under SQL Server's default null concatenation the whole FilterName becomes NULL,
            // so no filter is deleted.
            Connection.Execute(strCmd);

            strCmd = "UPDATE SCContractBillGroups SET ";
            strCmd += "BillGroup = " + Basic.SQLQuotedString(bg.BillGroup) + ",";
            strCmd += "Description = " + Basic.SQLQuotedString(bg.Description) + ",";
            strCmd += "Active = " + (bg.Active ? -1 : 0).ToString() + ",";
            strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            strCmd += "LastUpdate = getdate() ";
            strCmd += "WHERE GroupID = " + lGroupID.ToString();

            Connection.Execute(strCmd);

            // add a listview filter
            strSafeName = bg.BillGroup.Replace("'", "''");
            // A new filter is added for the new name even when the name did not change, replacing
            // the one deleted above.
            strCmd = "INSERT INTO ListDialogFilters (DialogType, FilterName, FilterString, Complex) VALUES (";
            strCmd += "'SC_CONTRACTSBILL', '" + strSafeName + " Billing Group', 'WHERE (bg.billgroup LIKE ~" + strSafeName + "%~)', 1)";
            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Deletes the bill group's list-dialog filter and then the group itself. The filter goes
        /// first because its name is looked up from the group row. The two statements run without a
        /// transaction.
        /// </summary>
        public static void SC_DeleteContractBillGroup(int lGroupID)
        {
            string strCmd = String.Empty;

            // Kill the old listview filter
            strCmd = "DELETE FROM ListDialogFilters WHERE DialogType='SC_CONTRACTSBILL' AND FilterName=(SELECT MAX(billgroup) FROM SCContractBillGroups WHERE GroupID= " + lGroupID.ToString() + ") + ' Billing Group'";
            Connection.Execute(strCmd);

            // Then delete the contract bill group
            strCmd = "DELETE SCContractBillGroups WHERE GroupID = " + lGroupID.ToString();
            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Deletes an equipment record and its meter rows in one transaction, then removes its
        /// stored files. Meters are deleted before the equipment row they reference. File removal
        /// runs after the commit, so a failed database delete leaves the files untouched. A failure
        /// inside DeleteAllFiles happens after the database change is already committed.
        /// </summary>
        public static void SC_DeleteEquipment(int lEquipmentID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;
            CoSHDBFiles cshFiles = null;

            try
            {
                Connection.BeginTrans("SC_DeleteEquipment", ref fTrans);

                strCmd = "DELETE FROM MTMeters WHERE EquipmentID = " + lEquipmentID.ToString();
                Connection.Execute(strCmd);

                strCmd = "DELETE FROM SCEquipments WHERE EquipmentID = " + lEquipmentID.ToString();
                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteEquipment", ref fTrans);

                cshFiles = new CoSHDBFiles();
                cshFiles.DeleteAllFiles(8, lEquipmentID);
                cshFiles.Dispose();
                cshFiles = null;
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteEquipment", fTrans);
            }
        }

        /// <summary>
        /// Saves equipment remarks as a note with history. With no note yet, a new SCEquipmentNotes
        /// row is inserted and linked to the equipment. With a note whose text differs, the old
        /// text is copied into SCEquipmentNoteDetails first, then the note and the equipment row
        /// are updated. Unchanged text writes nothing, and a NoteID whose note row is missing also
        /// writes nothing. No transaction spans these steps.
        /// </summary>
        public static void SC_UpdateEquipmentRemarks(int lEquipmentID, string strRemarks)
        {
            int lNoteID = 0;
            Results rs = null;
            SQLString cmd = new SQLString();

            // ISNULL maps a missing note link to 0, which selects the insert branch below. An
            // unknown EquipmentID does the same.
            cmd.Append("SELECT ISNULL(NoteID, 0) [NoteID] From SCEquipments WHERE EquipmentID = [@EquipmentID]");
            cmd.addInt("@EquipmentID", lEquipmentID);
            if (Connection.ExecuteSQLStringWithRs(cmd, out rs))
            {
                lNoteID = rs.FieldValueInt("NoteID");
            }
            else
            {
                lNoteID = 0;
            }
            Connection.CloseResults(rs);
            rs = null;
            cmd = null;

            // These fields are shared by the insert and the update. The insert adds creator
            // columns, and the update adds a WHERE clause later.
            SQLStatement stmt = new SQLStatement();
            stmt.Reset("SCEquipmentNotes");
            stmt.addString("Note", strRemarks);
            stmt.addString("UpdatorID", Common.AppUserName);
            stmt.addPreparedString("LastUpdate", "GetDate()");

            SQLString now;
            if (lNoteID == 0)
            {
                stmt.addString("CreatorID", Common.AppUserName);
                stmt.addPreparedString("CreateDate", "GetDate()");
                // The value ExecuteStatement returns when passed true is used as the new NoteID
                // and then stored on the equipment row.
                lNoteID = Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, true);

                UpdateEquipmentRemarks(lNoteID, lEquipmentID, strRemarks);
            }
            else
            {
                cmd = new SQLString();
                cmd.Append("SELECT Note FROM SCEquipmentNotes WHERE NoteID = [@NoteID]");
                cmd.addInt("@NoteID", lNoteID);
                if (Connection.ExecuteSQLStringWithRs(cmd, out rs))
                {
                    // Is this a change?
                    if (rs.FieldValueString("Note") != strRemarks)
                    {
                        // The current note is copied into the detail table before it is
                        // overwritten. The copy gets TypeID 1 and uses the old LastUpdate as its
                        // CreateDate, so the history row is dated when that text was last saved.
                        // Running this after the update would store the new text instead of the
                        // old.
                        now = new SQLString();
                        now.Append("INSERT INTO SCEquipmentNoteDetails (NoteID, Note, TypeID, CreatorID, CreateDate, UpdatorID, LastUpdate) SELECT NoteID, Note, 1 [TypeID], CreatorID, LastUpdate, UpdatorID, LastUpdate FROM SCEquipmentNotes WHERE NoteID = [@NoteID]");
                        now.addInt("@NoteID", lNoteID);
                        Connection.ExecuteSQLString(now);
                        now = null;


                        // The shared statement already carries Note, UpdatorID and LastUpdate, so
                        // only the WHERE clause is added for the update.
                        stmt.Where.Append("NoteID = [@NoteID]");
                        stmt.Where.addInt("@NoteID", lNoteID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);

                        // The equipment row is refreshed only when the text changed, which keeps
                        // its NoteFlag and Remarks in line with the note.
                        UpdateEquipmentRemarks(lNoteID, lEquipmentID, strRemarks);
                    }
                }
                Connection.CloseResults(rs);
                rs = null;
                cmd = null;
            }
            stmt = null;
        }

        /// <summary>
        /// Links the note to the equipment and mirrors its text into SCEquipments. NoteFlag is 1
        /// for non-empty remarks and 0 for an empty string. Remarks holds at most the first 1024
        /// characters: 1500 characters store the first 1024, and 20 characters store all 20. A null
        /// strRemarks throws at Length.
        /// </summary>
        private static void UpdateEquipmentRemarks(int lNoteID, int lEquipmentID, string strRemarks)
        {
            SQLStatement stmt = new SQLStatement();
            stmt.Reset("SCEquipments");
            stmt.addInt("NoteID", lNoteID);
            stmt.addInt("NoteFlag", strRemarks.Length > 0 ? 1 : 0);
            // Note: Remarks truncated to first X characters as design...kept for backwards compatibility only now anyway..the notes are fully supported
            stmt.addString("Remarks", strRemarks.Substring(0, System.Math.Min(strRemarks.Length, 1024)));
            stmt.addString("UpdatorID", Common.AppUserName);
            stmt.addPreparedString("LastUpdate", "GetDate()");

            stmt.Where.Append("EquipmentID = [@EquipmentID]");
            stmt.Where.addInt("@EquipmentID", lEquipmentID);

            Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);

            stmt = null;
        }

        /// <summary>
        /// Sets the free-text location of one equipment row and stamps the updater in a single
        /// statement, without a transaction.
        /// </summary>
        public static void SC_UpdateEquipmentLocation(int lEquipmentID, string strLocation)
        {
            string strCmd = String.Empty;

            strCmd = "UPDATE SCEquipments SET ";
            strCmd += "Location = " + Basic.SQLQuotedString(strLocation) + ",";
            strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            strCmd += "LastUpdate = getdate() ";
            strCmd += "WHERE EquipmentID = " + lEquipmentID.ToString() + "; ";

            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Updates a contract detail's location remarks only when the stored text differs, so an
        /// unchanged value leaves UpdatorID and LastUpdate as they were. A row whose
        /// LocationRemarks is NULL does not satisfy &lt;&gt; in SQL, so this statement does not
        /// update it.
        /// </summary>
        public static void SC_UpdateContractDetailLocation(int lContractDetailID, string strLocation)
        {
            string strCmd = String.Empty;

            strCmd = "UPDATE SCContractDetails SET ";
            strCmd += "LocationRemarks = " + Basic.SQLQuotedString(strLocation) + ",";
            strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            strCmd += "LastUpdate = getdate() ";
            strCmd += "WHERE ContractDetailID = " + lContractDetailID.ToString() +
                " AND LocationRemarks <> " + Basic.SQLQuotedString(strLocation) + "; ";

            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Copies one address onto equipment rows. It matches rows whose LocationID equals locID,
        /// plus rows with no LocationID whose CustomerID equals the same number. Example: locID 12
        /// updates equipment at location 12 and also unlocated equipment of customer 12. No updater
        /// or LastUpdate is stamped.
        /// </summary>
        public static void SC_UpdateEquipmentAddresses(int locID, CoAddress theAddress)
        {
            string strCmd = String.Empty;

            strCmd = "UPDATE SCEquipments SET Address = " + Basic.SQLQuotedString(theAddress.Street) + ", City = " + Basic.SQLQuotedString(theAddress.City) + ", State = " + Basic.SQLQuotedString(theAddress.State) + ", Zip = " + Basic.SQLQuotedString(theAddress.Zip) + " WHERE LocationID = '" + locID.ToString() + "' OR (LocationID IS NULL AND CustomerID = '" + locID.ToString() + "')";

            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Creates a billing cycle whose length is given by Days, Months and Years, the values
        /// SC_AddBillingCycleToDate reads, and returns the new BillingCycleID. Active is stored as
        /// -1 for true.
        /// </summary>
        public static int SC_InsertBillingCycle(CoSCBillingCycle bc)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertBillingCycle", ref fTrans);

                lID = Core.GetCounter("SCBillingCycles", "BillingCycleID");

                strCmd = "INSERT INTO SCBillingCycles (BillingCycleID, BillingCycle, Description, Days, Months, Years,";
                strCmd += " Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(bc.BillingCycle) + ",";
                strCmd += Basic.SQLQuotedString(bc.Description) + ",";
                strCmd += bc.Days.ToString() + ",";
                strCmd += bc.Months.ToString() + ",";
                strCmd += bc.Years.ToString() + ",";
                strCmd += (bc.Active ? -1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertBillingCycle", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertBillingCycle", fTrans);
            }

            return iID;
        }

        /// <summary>
        /// Rewrites the name, description, period parts and active flag of one billing cycle. Dates
        /// already computed from the old period are not recalculated here.
        /// </summary>
        public static void SC_UpdateBillingCycle(int lBillingCycleID, CoSCBillingCycle bc)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateBillingCycle", ref fTrans);

                strCmd = "UPDATE SCBillingCycles SET ";
                strCmd += "BillingCycle = " + Basic.SQLQuotedString(bc.BillingCycle) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(bc.Description) + ",";
                strCmd += "Days = " + bc.Days.ToString() + ",";
                strCmd += "Months = " + bc.Months.ToString() + ",";
                strCmd += "Years = " + bc.Years.ToString() + ",";
                strCmd += "Active = " + (bc.Active ? -1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE BillingCycleID = " + lBillingCycleID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateBillingCycle", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateBillingCycle", fTrans);
            }
        }

        /// <summary>
        /// Removes one billing cycle by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteBillingCycle(int lBillingCycleID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteBillingCycle", ref fTrans);

                strCmd = "DELETE FROM SCBillingCycles WHERE BillingCycleID = " + lBillingCycleID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteBillingCycle", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteBillingCycle", fTrans);
            }
        }

        /// <summary>
        /// Adds lCycles billing cycles to dt: years first, then months, then days, each multiplied
        /// by lCycles. The order matters because AddMonths clamps to the month's last day. Example:
        /// 31 Jan 2023 plus a cycle of 1 month and 1 day gives 28 Feb, then 1 Mar. If the cycle ID
        /// is not found, dt comes back unchanged, and a negative lCycles moves the date backwards.
        /// </summary>
        public static DateTime SC_AddBillingCycleToDate(System.DateTime dt, int lBillingCycleID, ref int lCycles)
        {
            Results rs = null;
            DateTime dtRet = Basic.DateNull;

            dtRet = dt;

            // If number of cycles is zero then ensure it's at least 1...otherwise actual breaks...
            if (lCycles == 0)
            {
                // A count of 0 becomes 1, and because lCycles is passed by ref, the caller sees
                // the 1 afterwards.
                lCycles = 1;
            }

            if (Connection.GetResults("SELECT Days, Months, Years FROM SCBillingCycles WHERE BillingCycleID = " + lBillingCycleID.ToString(), out rs))
            {
                // Example: a cycle of Years 0, Months 3, Days 0 with lCycles 2 moves the date
                // forward six months.
                dtRet = dtRet.AddYears(rs.FieldValueForceInt("Years") * lCycles);
                dtRet = dtRet.AddMonths(rs.FieldValueForceInt("Months") * lCycles);
                dtRet = dtRet.AddDays(rs.FieldValueForceInt("Days") * lCycles);
            }

            Connection.CloseResults(rs);

            return dtRet;
        }

        /// <summary>
        /// Overload for exactly one cycle. The local variable exists because the main overload
        /// takes the count by ref.
        /// </summary>
        public static DateTime SC_AddBillingCycleToDate(System.DateTime dt, int lBillingCycleID)
        {
            int cycles = 1;
            return SC_AddBillingCycleToDate(dt, lBillingCycleID, ref cycles);
        }

        /// <summary>
        /// Moves dt back by one billing cycle, again applying years, then months, then days. It is
        /// not an exact inverse of adding because of month-end clamping. Example: 31 Mar 2023 minus
        /// 1 month is 28 Feb, and adding 1 month back gives 28 Mar. An unknown cycle ID returns dt
        /// unchanged.
        /// </summary>
        public static DateTime SC_SubBillingCycleFromDate(System.DateTime dt, int lBillingCycleID)
        {
            Results rs = null;
            DateTime dtRet = Basic.DateNull;

            dtRet = dt;

            if (Connection.GetResults("SELECT Days, Months, Years FROM SCBillingCycles WHERE BillingCycleID = " + lBillingCycleID.ToString(), out rs))
            {
                dtRet = dtRet.AddYears(-rs.FieldValueInt("Years"));
                dtRet = dtRet.AddMonths(-rs.FieldValueInt("Months"));
                dtRet = dtRet.AddDays(-rs.FieldValueInt("Days"));
            }

            Connection.CloseResults(rs);

            return dtRet;
        }
        /// <summary>
        /// Creates an overage table with ten range and rate pairs and returns its new
        /// OverageTableID. The whole column list is built before the transaction opens. Only the
        /// counter-based ID is added inside the transaction, right before the insert.
        /// </summary>
        public static int SC_InsertOverageTable(CoSCOverageTable ot)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;

            try
            {
                SQLStatement cmd = new SQLStatement();

                cmd.Reset("SCOverageTables");
                cmd.addString("OverageTable", ot.OverageTable);
                cmd.addString("Description", ot.Description);
                cmd.addZNInt("Range1", ot.Range1);
                cmd.addDouble("Rate1", ot.Rate1);
                cmd.addZNInt("Range2", ot.Range2);
                cmd.addDouble("Rate2", ot.Rate2);
                cmd.addZNInt("Range3", ot.Range3);
                cmd.addDouble("Rate3", ot.Rate3);
                cmd.addZNInt("Range4", ot.Range4);
                cmd.addDouble("Rate4", ot.Rate4);
                cmd.addZNInt("Range5", ot.Range5);
                cmd.addDouble("Rate5", ot.Rate5);
                cmd.addZNInt("Range6", ot.Range6);
                cmd.addDouble("Rate6", ot.Rate6);
                cmd.addZNInt("Range7", ot.Range7);
                cmd.addDouble("Rate7", ot.Rate7);
                cmd.addZNInt("Range8", ot.Range8);
                cmd.addDouble("Rate8", ot.Rate8);
                cmd.addZNInt("Range9", ot.Range9);
                cmd.addDouble("Rate9", ot.Rate9);
                cmd.addZNInt("Range10", ot.Range10);
                cmd.addDouble("Rate10", ot.Rate10);
                cmd.addBool("Active", ot.Active);
                cmd.addString("CreatorID", Common.AppUserName);
                cmd.addString("UpdatorID", Common.AppUserName);
                cmd.addPreparedString("CreateDate", "GETDATE()");
                cmd.addPreparedString("LastUpdate", "GETDATE()");

                // The transaction opens only after the statement is assembled, so an exception
                // while reading fields from ot never opens one.
                Connection.BeginTrans("SC_InsertOverageTable", ref fTrans);

                lID = Core.GetCounter("SCOverageTables", "OverageTableID");

                cmd.addInt("OverageTableID", lID);

                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Insert, false);

                iID = lID;

                Connection.CommitTrans("SC_InsertOverageTable", ref fTrans);

                cmd = null;
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertOverageTable", fTrans);
            }
            return iID;
        }

        /// <summary>
        /// Overwrites all ten range and rate pairs, the name, the description and the active flag
        /// of one overage table, and leaves the creator columns alone. The transaction wraps only
        /// the execute.
        /// </summary>
        public static void SC_UpdateOverageTable(int lOverageTableID, CoSCOverageTable ot)
        {
            bool fTrans = false;

            try
            {
                SQLStatement cmd = new SQLStatement();

                cmd.Reset("SCOverageTables");
                cmd.addString("OverageTable", ot.OverageTable);
                cmd.addString("Description", ot.Description);
                cmd.addZNInt("Range1", ot.Range1);
                cmd.addDouble("Rate1", ot.Rate1);
                cmd.addZNInt("Range2", ot.Range2);
                cmd.addDouble("Rate2", ot.Rate2);
                cmd.addZNInt("Range3", ot.Range3);
                cmd.addDouble("Rate3", ot.Rate3);
                cmd.addZNInt("Range4", ot.Range4);
                cmd.addDouble("Rate4", ot.Rate4);
                cmd.addZNInt("Range5", ot.Range5);
                cmd.addDouble("Rate5", ot.Rate5);
                cmd.addZNInt("Range6", ot.Range6);
                cmd.addDouble("Rate6", ot.Rate6);
                cmd.addZNInt("Range7", ot.Range7);
                cmd.addDouble("Rate7", ot.Rate7);
                cmd.addZNInt("Range8", ot.Range8);
                cmd.addDouble("Rate8", ot.Rate8);
                cmd.addZNInt("Range9", ot.Range9);
                cmd.addDouble("Rate9", ot.Rate9);
                cmd.addZNInt("Range10", ot.Range10);
                cmd.addDouble("Rate10", ot.Rate10);
                cmd.addBool("Active", ot.Active);
                cmd.addString("UpdatorID", Common.AppUserName);
                cmd.addPreparedString("LastUpdate", "GETDATE()");
                cmd.Where.Append("OverageTableID=[@OverageTableID]");
                cmd.Where.addInt("@OverageTableID", lOverageTableID);

                Connection.BeginTrans("SC_UpdateOverageTable", ref fTrans);

                Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Update);

                Connection.CommitTrans("SC_UpdateOverageTable", ref fTrans);

                cmd = null;
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateOverageTable", fTrans);
            }
        }

        /// <summary>
        /// Removes one overage table by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteOverageTable(int lOverageTableID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteOverageTable", ref fTrans);

                strCmd = "DELETE FROM SCOverageTables WHERE OverageTableID = " + lOverageTableID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteOverageTable", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteOverageTable", fTrans);
            }
        }

        /// <summary>
        /// Replaces a contract's remarks and stamps the updater in a single statement without a
        /// transaction. Unlike equipment remarks, no history row is kept.
        /// </summary>
        public static void SC_UpdateContractRemarks(int lContractID, string strRemarks)
        {
            string strCmd = String.Empty;

            strCmd = "UPDATE SCContracts SET ";
            strCmd += "Remarks = " + Basic.SQLQuotedString(strRemarks) + ",";
            strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            strCmd += "LastUpdate = getdate() ";
            strCmd += "WHERE ContractID = " + lContractID.ToString() + "; ";

            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Bill is written as -1 for true and 0 for false.
        /// </summary>
        public static void SC_UpdateContractBillFlag(int lContractID, bool blnBillFlag)
        {
            string strCmd = String.Empty;

            strCmd = "UPDATE SCContracts SET ";
            strCmd += "Bill = " + (blnBillFlag ? -1 : 0).ToString() + ",";
            strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            strCmd += "LastUpdate = getdate() ";
            strCmd += "WHERE ContractID = " + lContractID.ToString() + "; ";

            Connection.Execute(strCmd);
        }

        /// <summary>
        /// Creates a problem code and returns its new ID. Active is stored as -1 for true, but
        /// BypassMeterReadingRequirement as 1, so the two flags in the same row use different true
        /// values.
        /// </summary>
        public static int SC_InsertProblemCode(CoSCProblemCode pc)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertProblemCode", ref fTrans);

                lID = Core.GetCounter("SCProblemCodes", "ProblemCodeID");

                strCmd = "INSERT INTO SCProblemCodes (ProblemCodeID, ProblemCode, Description,";
                strCmd += " Active, BypassMeterReadingRequirement, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(pc.ProblemCode) + ",";
                strCmd += Basic.SQLQuotedString(pc.Description) + ",";
                strCmd += (pc.Active ? -1 : 0).ToString() + ",";
                strCmd += (pc.BypassMeterReadingRequirement ? 1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertProblemCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertProblemCode", fTrans);
            }
            return iID;
        }

        /// <summary>
        /// Rewrites one problem code, using the same -1 and 1 encodings for Active and
        /// BypassMeterReadingRequirement as the insert.
        /// </summary>
        public static void SC_UpdateProblemCode(int lProblemCodeID, CoSCProblemCode pc)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateProblemCode", ref fTrans);

                strCmd = "UPDATE SCProblemCodes SET ";
                strCmd += "ProblemCode = " + Basic.SQLQuotedString(pc.ProblemCode) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(pc.Description) + ",";
                strCmd += "Active = " + (pc.Active ? -1 : 0).ToString() + ",";
                strCmd += "BypassMeterReadingRequirement = " + (pc.BypassMeterReadingRequirement ? 1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE ProblemCodeID = " + lProblemCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateProblemCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateProblemCode", fTrans);
            }
        }

        /// <summary>
        /// Removes one problem code by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteProblemCode(int lProblemCodeID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteProblemCode", ref fTrans);

                strCmd = "DELETE FROM SCProblemCodes WHERE ProblemCodeID = " + lProblemCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteProblemCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteProblemCode", fTrans);
            }
        }

        /// <summary>
        /// Creates a repair code and returns its new ID. It has the same shape as the problem code
        /// insert, without the bypass flag, and stores Active as -1 for true.
        /// </summary>
        public static int SC_InsertRepairCode(CoSCRepairCode rc)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertRepairCode", ref fTrans);

                lID = Core.GetCounter("SCRepairCodes", "RepairCodeID");

                strCmd = "INSERT INTO SCRepairCodes (RepairCodeID, RepairCode, Description,";
                strCmd += " Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(rc.RepairCode) + ",";
                strCmd += Basic.SQLQuotedString(rc.Description) + ",";
                strCmd += (rc.Active ? -1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertRepairCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertRepairCode", fTrans);
            }
            return iID;
        }

        /// <summary>
        /// Rewrites the code, description and active flag of one repair code and stamps the
        /// updater.
        /// </summary>
        public static void SC_UpdateRepairCode(int lRepairCodeID, CoSCRepairCode rc)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateRepairCode", ref fTrans);

                strCmd = "UPDATE SCRepairCodes SET ";
                strCmd += "RepairCode = " + Basic.SQLQuotedString(rc.RepairCode) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(rc.Description) + ",";
                strCmd += "Active = " + (rc.Active ? -1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE RepairCodeID = " + lRepairCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateRepairCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateRepairCode", fTrans);
            }
        }

        /// <summary>
        /// Removes one repair code by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteRepairCode(int lRepairCodeID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteRepairCode", ref fTrans);

                strCmd = "DELETE FROM SCRepairCodes WHERE RepairCodeID = " + lRepairCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteRepairCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteRepairCode", fTrans);
            }
        }

        /// <summary>
        /// Creates an interrupt code from the counter-allocated ID and returns that ID. Active is
        /// stored as -1 for true.
        /// </summary>
        public static int SC_InsertInterruptCode(CoSCInterruptCode IC)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertInterruptCode", ref fTrans);

                lID = Core.GetCounter("SCInterruptCodes", "InterruptCodeID");

                strCmd = "INSERT INTO SCInterruptCodes (InterruptCodeID, InterruptCode, Description,";
                strCmd += " Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(IC.InterruptCode) + ",";
                strCmd += Basic.SQLQuotedString(IC.Description) + ",";
                strCmd += (IC.Active ? -1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertInterruptCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertInterruptCode", fTrans);
            }
            return iID;
        }

        /// <summary>
        /// Rewrites the code, description and active flag of one interrupt code and stamps the
        /// updater.
        /// </summary>
        public static void SC_UpdateInterruptCode(int lInterruptCodeID, CoSCInterruptCode IC)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateInterruptCode", ref fTrans);

                strCmd = "UPDATE SCInterruptCodes SET ";
                strCmd += "InterruptCode = " + Basic.SQLQuotedString(IC.InterruptCode) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(IC.Description) + ",";
                strCmd += "Active = " + (IC.Active ? -1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE InterruptCodeID = " + lInterruptCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateInterruptCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateInterruptCode", fTrans);
            }
        }

        /// <summary>
        /// Removes one interrupt code by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteInterruptCode(int lInterruptCodeID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteInterruptCode", ref fTrans);

                strCmd = "DELETE FROM SCInterruptCodes WHERE InterruptCodeID = " + lInterruptCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteInterruptCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteInterruptCode", fTrans);
            }
        }

        /// <summary>
        /// Inserts by passing 0 as the ID, which SC_SaveIncompleteCode treats as a request to
        /// allocate a new one. Returns the new IncompleteCodeID.
        /// </summary>
        public static int SC_InsertIncompleteCode(ref CoSCIncompleteCode IC)
        {

            return SC_SaveIncompleteCode(0, IC);
        }

        /// <summary>
        /// Inserts when lIncompleteCodeID is 0 or negative, otherwise updates that row, and returns
        /// the ID it used. The shared columns are built before the transaction; the insert path
        /// adds the counter ID and creator columns, and the update path adds a WHERE clause.
        /// Example: called with 0, a counter value such as 57 is allocated and returned; called
        /// with 57, row 57 is updated and 57 is returned.
        /// </summary>
        public static int SC_SaveIncompleteCode(int lIncompleteCodeID, CoSCIncompleteCode IC)
        {
            int iID = 0;
            bool fTrans = false;

            try
            {
                SQLStatement cmd = null;

                cmd = new SQLStatement();

                cmd.Reset("SCIncompleteCodes");
                cmd.addString("IncompleteCode", IC.IncompleteCode);
                cmd.addString("Description", IC.Description);
                cmd.addString("Category", IC.Category);
                cmd.addZNInt("OnHoldCodeID", DG.Utils.Conversion.General.NegOneToZero(IC.OnHoldID));
                cmd.addBool("Active", IC.Active);
                cmd.addString("UpdatorID", Common.AppUserName);
                cmd.addPreparedString("LastUpdate", "GETDATE()");

                Connection.BeginTrans("SC_SaveIncompleteCode", ref fTrans);

                // Zero or negative selects the insert. Any positive value is taken as an existing
                // row, and an ID with no matching row updates nothing.
                if (lIncompleteCodeID <= 0)
                {
                    lIncompleteCodeID = Core.GetCounter("SCIncompleteCodes", "IncompleteCodeID");
                    cmd.addInt("IncompleteCodeID", lIncompleteCodeID);
                    cmd.addString("CreatorID", Common.AppUserName);
                    cmd.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    cmd.Where.Append("IncompleteCodeID=[@IncompleteCodeID]");
                    cmd.Where.addInt("@IncompleteCodeID", lIncompleteCodeID);
                    Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Update);
                }
                cmd = null;

                iID = lIncompleteCodeID;

                Connection.CommitTrans("SC_SaveIncompleteCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_SaveIncompleteCode", fTrans);
            }
            return iID;
        }
        /// <summary>
        /// Update wrapper. The returned ID is discarded because it equals the one passed in.
        /// </summary>
        public static void SC_UpdateIncompleteCode(int lIncompleteCodeID, ref CoSCIncompleteCode IC)
        {
            SC_SaveIncompleteCode(lIncompleteCodeID, IC);
        }

        /// <summary>
        /// Removes one incomplete code by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteIncompleteCode(int lIncompleteCodeID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteIncompleteCode", ref fTrans);

                strCmd = "DELETE FROM SCIncompleteCodes WHERE IncompleteCodeID = " + lIncompleteCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteIncompleteCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteIncompleteCode", fTrans);
            }
        }

        /// <summary>
        /// Creates a call type and returns the new CallTypeID. The row holds the estimated
        /// duration, category, priority, icon, escalation flag and activity code. PriorityID and
        /// ActivityCodeID are written as bare numbers, and Escalate and Active are stored as -1 for
        /// true.
        /// </summary>
        public static int SC_InsertCallType(CoSCCallType ct)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertCallType", ref fTrans);

                lID = Core.GetCounter("SCCallTypes", "CallTypeID");

                strCmd = "INSERT INTO SCCallTypes (CallTypeID, CallType, Description, EstDuration, Category,";
                strCmd += " PriorityID, Icon, Escalate, ActivityCodeID, Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(ct.CallType) + ",";
                strCmd += Basic.SQLQuotedString(ct.Description) + ",";
                strCmd += ct.EstDuration.ToString() + ",";
                strCmd += Basic.SQLQuotedString(ct.Category) + ",";
                strCmd += ct.PriorityID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(ct.Icon) + ",";
                strCmd += (ct.Escalate ? -1 : 0).ToString() + ",";
                strCmd += ct.ActivityCodeID.ToString() + ",";
                strCmd += (ct.Active ? -1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertCallType", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertCallType", fTrans);
            }
            return iID;
        }

        /// <summary>
        /// Rewrites every editable column of one call type, with the same -1 encoding for Escalate
        /// and Active as the insert, and stamps the updater.
        /// </summary>
        public static void SC_UpdateCallType(int lCallTypeID, CoSCCallType ct)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateCallType", ref fTrans);

                strCmd = "UPDATE SCCallTypes SET ";
                strCmd += "CallType = " + Basic.SQLQuotedString(ct.CallType) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(ct.Description) + ",";
                strCmd += "EstDuration = " + ct.EstDuration.ToString() + ",";
                strCmd += "Category = " + Basic.SQLQuotedString(ct.Category) + ",";
                strCmd += "PriorityID = " + ct.PriorityID.ToString() + ",";
                strCmd += "Icon = " + Basic.SQLQuotedString(ct.Icon) + ",";
                strCmd += "Escalate = " + (ct.Escalate ? -1 : 0).ToString() + ",";
                strCmd += "ActivityCodeID = " + ct.ActivityCodeID.ToString() + ",";
                strCmd += "Active = " + (ct.Active ? -1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE CallTypeID = " + lCallTypeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateCallType", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateCallType", fTrans);
            }
        }

        /// <summary>
        /// Removes one call type by ID in its own transaction.
        /// </summary>
        public static void SC_DeleteCallType(int lCallTypeID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteCallType", ref fTrans);

                strCmd = "DELETE FROM SCCallTypes WHERE CallTypeID = " + lCallTypeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteCallType", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteCallType", fTrans);
            }
        }

        /// <summary>
        /// Creates a cancel code from the counter-allocated ID and returns that ID. Active is
        /// stored as -1 for true.
        /// </summary>
        public static int SC_InsertCancelCode(CoSCCancelCode cc)
        {
            int iID = 0;
            bool fTrans = false;
            int lID = 0;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_InsertCancelCode", ref fTrans);

                lID = Core.GetCounter("SCCancelCodes", "CancelCodeID");

                strCmd = "INSERT INTO SCCancelCodes (CancelCodeID, CancelCode, Description,";
                strCmd += " Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                strCmd += lID.ToString() + ",";
                strCmd += Basic.SQLQuotedString(cc.CancelCode) + ",";
                strCmd += Basic.SQLQuotedString(cc.Description) + ",";
                strCmd += (cc.Active ? -1 : 0).ToString() + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "getdate(),";
                strCmd += "getdate()); ";

                Connection.Execute(strCmd);

                iID = lID;

                Connection.CommitTrans("SC_InsertCancelCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_InsertCancelCode", fTrans);
            }
            return iID;
        }

        /// <summary>
        /// Rewrites the code, description and active flag of one cancel code and stamps the updater
        /// and LastUpdate.
        /// </summary>
        public static void SC_UpdateCancelCode(int lCancelCodeID, CoSCCancelCode cc)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_UpdateCancelCode", ref fTrans);

                strCmd = "UPDATE SCCancelCodes SET ";
                strCmd += "CancelCode = " + Basic.SQLQuotedString(cc.CancelCode) + ",";
                strCmd += "Description = " + Basic.SQLQuotedString(cc.Description) + ",";
                strCmd += "Active = " + (cc.Active ? -1 : 0).ToString() + ",";
                strCmd += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strCmd += "LastUpdate = getdate() ";
                strCmd += "WHERE CancelCodeID = " + lCancelCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_UpdateCancelCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_UpdateCancelCode", fTrans);
            }
        }

        /// <summary>
        /// Removes one cancel code by ID in its own transaction. Rows elsewhere that refer to it
        /// are not touched.
        /// </summary>
        public static void SC_DeleteCancelCode(int lCancelCodeID)
        {
            bool fTrans = false;
            string strCmd = String.Empty;

            try
            {
                Connection.BeginTrans("SC_DeleteCancelCode", ref fTrans);

                strCmd = "DELETE FROM SCCancelCodes WHERE CancelCodeID = " + lCancelCodeID.ToString() + "; ";

                Connection.Execute(strCmd);

                Connection.CommitTrans("SC_DeleteCancelCode", ref fTrans);
            }
            finally
            {
                if (fTrans)
                    Connection.RollbackTrans("SC_DeleteCancelCode", fTrans);
            }
        }
    }
}
