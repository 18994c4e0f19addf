/*
 * Tests the service module against the shared company database, covering setup codes, equipment
 * and its sub-components, meters and readings, service calls from scheduling to completion, work
 * orders, and contracts through billing, accrual, overage, proposal and void. Static helpers such
 * as NewCustomer, NewItem, NewEquipment, NewMeteredEquipment, NewTechnician, NewCall, NewContract
 * and NewOverageContract save rows and return their IDs or objects, and later helpers chain them:
 * a contract needs a customer and equipment made first. Bill wraps the queue sequence several
 * tests share, which inserts, refreshes meters, validates, readies and posts. Results are checked
 * by reading tables directly through Connection and by comparing GL account balances taken before
 * and after a posting. Each test uses its own number suffixes for codes, so its rows stay apart
 * from those of other tests.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.EA.BL;
using DG.EA.BL.services;
using DG.DB.Utils;
using Xunit;
using Basic = DG.DB.Utils.Basic;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other, and here they
    /// share the database that CoConnection.Instance points at.
    /// </summary>
    [Collection("Company")]
    public class SCTests {
        /// <summary>
        /// Shortcut to the service module object of the shared connection; every SC call in this
        /// class goes through it.
        /// </summary>
        static CoSC SC => CoConnection.Instance.SC;

        /// <summary>
        /// Saves a customer with only the fields these tests need and returns the new ID; the
        /// number also forms the customer name.
        /// </summary>
        internal static int NewCustomer(string number) {
            var c = CoConnection.Instance.AR.CreateCustomer();
            c.CustomerNumber = number; c.CustomerName = "Customer " + number; c.Address = "1 Main St"; c.City = "Springfield";
            c.Save();
            return c.CustomerID;
        }

        /// <summary>
        /// Saves an inventory item whose description is built from its code and returns the new
        /// ItemID.
        /// </summary>
        internal static int NewItem(string item) {
            var i = CoConnection.Instance.IC.CreateItem();
            i.Item = item; i.Description = "Item " + item;
            i.Save();
            return i.ItemID;
        }

        /// <summary>
        /// Saves active equipment whose owner and bill-to are the same customer, and returns the ID
        /// that Save hands back.
        /// </summary>
        internal static int NewEquipment(string number, int customerID, int itemID) {
            var e = SC.CreateEquipment();
            e.EquipmentNumber = number; e.CustomerID = customerID; e.BillToID = customerID; e.ItemID = itemID; e.Active = true;
            return e.Save();
        }

        [Fact]
        public void ServiceCodesInsertUpdateAndDelete() {
            // The cycle is three months, so adding it to 15 January 2024 must give 15 April 2024.
            int cycle = SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "Q41", Description = "Quarter", Months = 3 });
            Assert.Equal(new DateTime(2024, 4, 15), SC.AddBillingCycleToDate(new DateTime(2024, 1, 15), cycle));

            var ct = SC.CreateCallType();
            ct.CallType = "CT41"; ct.Description = "Repair"; ct.EstDuration = 90;
            int ctID = SC.InsertCallType(ct);
            ct.Description = "Repair call";
            // The update is keyed by the ID the insert returned. Looking the code up among active
            // rows must still find that same ID, so the update changed the row and did not add a
            // second one.
            SC.UpdateCallType(ctID, ct);
            Assert.Equal(ctID, Connection.GetSingleDBValueInt("CallTypeID", "SCCallTypes", "Active = 1 AND CallType = 'CT41'"));
            var loaded = SC.CreateCallType();
            loaded.Load(ctID);
            // The tuple compares all three loaded fields in one assertion, including the
            // description changed by the update.
            Assert.Equal(("CT41", "Repair call", 90), (loaded.CallType, loaded.Description, loaded.EstDuration));

            int pc = SC.InsertProblemCode(new CoSCProblemCode { ProblemCode = "PC41", Description = "Jam", Active = true });
            var problem = new CoSCProblemCode();
            problem.Load(pc);
            Assert.Equal("Jam", problem.Description);

            SC.InsertTerritory(new CoSCTerritory { Territory = "T41", Description = "North", Active = true });
            // The territory insert's return value is not kept, so the lookup by number only has to
            // find some ID other than the null ID.
            Assert.NotEqual(Basic.IDNull, CoSCTerritory.GetIDForNumber("T41"));

            int bc = SC.InsertBillCode(new CoSCBillCode { BillCode = "BC41", Description = "Standard", LaborRate = 75m, Active = true });
            // For bill codes, the lookup by number must match the ID returned by the insert
            // exactly.
            Assert.Equal(bc, CoSCBillCode.GetIDForNumber("BC41"));

            SC.DeleteCallType(ctID);
            loaded = SC.CreateCallType();
            loaded.Load(ctID);
            // Loading the deleted ID leaves CallType empty, which is how the test detects that the
            // row is gone.
            Assert.Equal(string.Empty, loaded.CallType);
        }

        [Fact]
        public void EquipmentSavesAndLoadsWithRemarksLocationAndCondition() {
            int cust = NewCustomer("C42"), item = NewItem("I42");
            // The condition is saved on its own, apart from the equipment, and is only reloaded at
            // the end to check its name.
            int cond = new CoSCEquipmentCondition { Name = "Good42", Description = "Good" }.Save();
            var e = SC.CreateEquipment();
            e.EquipmentNumber = "E42"; e.CustomerID = cust; e.BillToID = cust; e.ItemID = item; e.SerialNumber = "S42"; e.Active = true;
            int id = e.Save();
            // Looking the equipment up by its number must return the same ID that Save returned.
            Assert.Equal(id, CoSCEquipment.GetIDForNumber("E42"));
            SC.UpdateEquipmentRemarks(id, "Needs toner");
            SC.UpdateEquipmentLocation(id, "2nd floor");
            // The address update is keyed by the customer ID, yet the assertion reads the street
            // and city back from the equipment. The update therefore reaches equipment belonging
            // to that customer.
            SC.UpdateEquipmentAddresses(cust, new CoAddress { Street = "9 Elm St", City = "Shelbyville" });
            var loaded = SC.CreateEquipment();
            loaded.Load(id);
            // Item comes back as the code I42 even though only ItemID was set, so Load fills the
            // item code from the item row.
            Assert.Equal(("I42", "S42", "Needs toner", "2nd floor", "9 Elm St", "Shelbyville"),
                (loaded.Item, loaded.SerialNumber, loaded.Remarks, loaded.Location, loaded.Address, loaded.City));
            var condition = new CoSCEquipmentCondition();
            condition.Load(cond);
            Assert.Equal("Good42", condition.Name);
        }

        [Fact]
        public void EquipmentConditionSavedTwiceUpdatesItsRow() {
            var condition = new CoSCEquipmentCondition { Name = "Fair42", Description = "Fair" };
            int id = condition.Save();
            condition.Description = "Fair, scratched";
            // A second Save on the same object must return the same ID.
            Assert.Equal(id, condition.Save());
            // Counting rows by name shows the second save changed the row in place: there is
            // exactly one row, and it holds the new description.
            Assert.Equal(1, Connection.GetSingleDBValueInt("COUNT(*)", "SCEquipmentConditions", "ConditionName = 'Fair42'"));
            Assert.Equal("Fair, scratched", Connection.GetSingleDBValueString("Description", "SCEquipmentConditions", "SCEquipmentConditionID = " + id));
        }

        [Fact]
        public void SubComponentsAreBuiltIntoTheHostWithTheirHistory() {
            // Item tracking is switched on under the sales registry key, and the cache is cleared
            // so the next read sees it. The finally block sets the value back to 0 and clears the
            // cache again.
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SalesRegKey, "EnableTracking", 1);
            CoDBUtilities.ClientRegistry.ClearCache();
            try {
                // The tracking configuration is created in add-new mode with a null ID. Its
                // TrackingConfigID, filled in by Save, is what Tracked attaches to items.
                CoShTGDataManager dm = new CoTG().CreateDataManager(DG.Utils.Consts.CO_UPDATE, DG.Utils.Consts.DialogOpenMode.CO_OPENADDNEW, Basic.IDNull);
                dm.TrackingConfigName = "EQH42"; dm.TrackingConfigDescription = "Equipment history"; dm.TrackingGroupID = 1;
                Assert.True(dm.Save());
                // Local helper that saves an item whose equipment tracking config is the one just
                // saved, and returns the item's ID.
                int Tracked(string number) {
                    var item = CoConnection.Instance.IC.CreateItem();
                    item.Item = number; item.Description = "Item " + number; item.TrackingConfigEquipID = dm.TrackingConfigID;
                    item.Save();
                    return item.ItemID;
                }
                // The host and the finisher are equipment of tracked items, each on its own
                // customer; the toner is a plain item, not equipment.
                int cust = NewCustomer("C42S"), host = NewEquipment("E42S", cust, Tracked("I42S"));
                int finisher = NewEquipment("E42T", NewCustomer("C42T"), Tracked("I42T")), toner = NewItem("I42U");
                CoSCEquipment e = SC.CreateEquipment();
                e.Load(host);
                CoSCEquipmentSubComponents subs = e.get_Subcomponents(true);
                // Each tuple is (child equipment, child item, quantity). The finisher goes in as
                // equipment with no item, and the toner goes in as an item with quantity 2 and no
                // equipment.
                foreach (var (eq, item, qty) in new[] { (finisher, 0, 1), (0, toner, 2) }) {
                    CoSCEquipmentSubComponent sub = SC.CreateEquipmentSubComponent();
                    sub.ParentEquipmentID = host; sub.ChildEquipmentID = eq; sub.ChildItemID = item; sub.Quantity = qty; sub.Added = true;
                    subs.AddSubComponent(sub);
                }
                var (dp, period) = Periods(DateTime.Today);
                // The build is dated today in the periods Periods derives for today, and its
                // number argument is "(Next)". After creation it must hold two tracking
                // equipments.
                subs.CreateBuild(DateTime.Today, dp, period, "(Next)", "Finisher and toner", Basic.IDNull, Basic.IDNull, "", false, false);
                Assert.Equal(2, subs.Build.TrackingEquipments.Count);
                subs.Save();
                // Saving writes build detail rows under the build's new ID: two of them, matching
                // the two sub-components added.
                Assert.Equal(2, Connection.GetSingleDBValueInt("COUNT(*)", "SCEquipmentBuildDetails", "BuildID = " + subs.Build.BuildID));
                // Query prefix that finds the entry type of the history row for this build's
                // number on one equipment; each call appends an equipment ID. The host and the
                // finisher must get different entry types.
                string history = "SELECT v.ShEntryTypeID FROM SCEquipmentHistory h INNER JOIN ShTrackingValueGroups v ON v.ShTrackingValueGroupID = h.ShTrackingValueGroupID"
                    + " WHERE h.TransactionTypeID = 66 AND h.Reference = " + Basic.SQLQuotedString(subs.Build.BuildNumber) + " AND h.EquipmentID = ";
                Assert.Equal((110, 111), (Connection.GetSingleDBValueInt(history + host), Connection.GetSingleDBValueInt(history + finisher)));
                e = SC.CreateEquipment();
                e.Load(host);
                // A fresh load returns the saved sub-components in the order they were added: the
                // finisher first, by equipment number, then the toner item with its quantity of 2.
                subs = e.get_Subcomponents();
                Assert.Equal(("E42T", "I42U", 2), (subs.Item(0).EquipmentNumber, subs.Item(1).Item, subs.Item(1).Quantity));
                CoSCEquipment child = SC.CreateEquipment();
                child.Load(finisher);
                // After the build, the finisher records the host as its parent.
                Assert.Equal(host, child.ParentID);
                // the attached finisher moves with its host
                e.Address = "5 Oak St";
                e.Save();
                Assert.Equal("5 Oak St", Connection.GetSingleDBValueString("Address", "SCEquipments", "EquipmentID = " + finisher));
                // a build can turn the host into another item
                int upgrade = NewItem("I42V");
                // The extra final argument names the item the host becomes. After saving, the
                // host's ItemID in the table is the new item's ID.
                subs.CreateBuild(DateTime.Today, dp, period, "(Next)", "Upgrade", Basic.IDNull, Basic.IDNull, "", false, false, upgrade);
                subs.Save();
                Assert.Equal(upgrade, Connection.GetSingleDBValueInt("ItemID", "SCEquipments", "EquipmentID = " + host));
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SalesRegKey, "EnableTracking", 0);
                CoDBUtilities.ClientRegistry.ClearCache();
            }
        }

        [Fact]
        public void EquipmentBuildLoadedAndSavedAgainKeepsItsPeriods() {
            // Saves a build directly, without sub-components, then loads it and saves it again
            // with a changed description.
            int eq = NewEquipment("E42B", NewCustomer("C42B"), NewItem("I42B"));
            var (dp, period) = Periods(DateTime.Today);
            var build = new CoSCEquipmentBuild { EquipmentID = eq, BuildNumber = "B42B", BuildDate = DateTime.Today, Period = period, DatePeriod = dp, Description = "Toner" };
            int id = build.Save();
            var loaded = new CoSCEquipmentBuild();
            loaded.Load(id);
            loaded.Description = "Toner and drum";
            loaded.Save();
            string where = "BuildID = " + id;
            // Both period columns must still hold the values Periods computed for today, so the
            // load-and-save path keeps them unchanged.
            Assert.Equal((period, dp), (Connection.GetSingleDBValueInt("Period", "SCEquipmentBuilds", where), Connection.GetSingleDBValueInt("DatePeriod", "SCEquipmentBuilds", where)));
        }

        /// <summary>
        /// Creates equipment with one default meter of a new meter type, on a fresh customer and
        /// item named from the number. The meter is added to the equipment's meter list before the
        /// equipment is saved, so the meter's ID is only read after Save and returned through
        /// meterID.
        /// </summary>
        internal static int NewMeteredEquipment(string number, out int meterID) {
            var type = new CoMTMeterType { MeterType = "BW" + number, Description = "Black and white", Active = true };
            var e = SC.CreateEquipment();
            e.EquipmentNumber = number; e.CustomerID = e.BillToID = NewCustomer("C" + number); e.ItemID = NewItem("I" + number); e.Active = true;
            // The meter type is saved inside the initializer, so its ID is in place before the
            // meter is built.
            var meter = new CoMTMeter { MeterTypeID = type.Save(), Description = "Total", IsDefault = true, Active = true, MeterDigits = 6, AvgMonthlyVolume3Mo = 3025, IncludeInMeterRequests = true };
            e.get_Meters().Add(meter);
            int id = e.Save();
            meterID = meter.ID;
            return id;
        }

        /// <summary>
        /// Records one reading. A new reading group is built for the equipment, dated, marked as
        /// coming from a service call, and given a display value on its first meter; Save must
        /// return a positive value.
        /// </summary>
        internal static void Read(int equipmentID, DateTime date, double display) {
            var g = new CoMTMeterReadingGroup();
            g.LoadNewByEquipment(equipmentID);
            g.ReadingDate = date; g.MeterSourceID = (int)CoSCEnums.MTMeterSource.ServiceCall;
            // Index 0 is the only meter that equipment from NewMeteredEquipment has.
            g[0].Display = display;
            Assert.True(g.Save() > 0);
        }

        [Fact]
        public void MeterReadingsGiveUsageAndEstimates() {
            int eq = NewMeteredEquipment("E43", out _);
            Read(eq, new DateTime(2024, 1, 1), 1000);
            Read(eq, new DateTime(2024, 2, 1), 1600);
            // Two readings one month apart leave two history rows for the equipment.
            Assert.Equal(2, Connection.GetSingleDBValueInt("COUNT(*)", "SCEquipmentHistory", "EquipmentID = " + eq));
            var service = new MeterReadingService(eq);
            // Usage between the two reading dates is 1600 - 1000 = 600.
            Assert.Equal(600, service.GetUsage(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1)));
            // Ten days after the last reading of 1600, the service's estimate for that date must
            // be 2600.
            Assert.Equal(2600, service.GetMeterReadingForDate(new DateTime(2024, 2, 11)));
            var request = new CoMTMeterReadingRequest();
            // The request data is built for this one equipment, and the message body must name the
            // equipment and carry its last reading of 1600.
            Results data = request.GetMeterRequestData(new[] { eq }, "meters@example.com", 0, true);
            string body = request.GetRequestMessage(data._InternalRs);
            Assert.Contains("E43", body);
            Assert.Contains("1600", body);
        }

        [Fact]
        public void FormulaTemplateLoadsWithTheMeterTypesItWasSavedWith() {
            int bw = new CoMTMeterType { MeterType = "BW43F", Description = "Black and white", Active = true }.Save();
            int color = new CoMTMeterType { MeterType = "CL43F", Description = "Color", Active = true }.Save();
            // The formula string holds the expression and then one meter type ID for each ? in
            // order. Loading the saved template must give two items in that same order.
            var t = new CoMTFormulaTemplate { Description = "Total 43", Formula = "?+?, " + bw + ", " + color };
            var loaded = new CoMTFormulaTemplate();
            loaded.Load(t.Save());
            Assert.Equal((2, bw, color), (loaded.Count, loaded.GetItem(0).MeterTypeID, loaded.GetItem(1).MeterTypeID));
        }

        [Fact]
        public void MeterReadingGroupResyncsWithItsOwnEquipment() {
            int eq = NewMeteredEquipment("E43R", out int meterID);
            var g = new CoMTMeterReadingGroup();
            g.LoadNewByEquipment(eq);
            g.ResyncWithEquipment();
            // Resyncing against the same equipment keeps its single meter with the same ID and
            // does not mark it deleted.
            Assert.Equal((1, meterID, false), (g.Count, g[0].MeterID, g[0].Deleted));
        }

        /// <summary>
        /// Saves an active agent flagged as a technician and returns its ID for use in calls and
        /// labor.
        /// </summary>
        internal static int NewTechnician(string number) {
            var agent = CoConnection.Instance.SH.CreateAgent();
            agent.AgentNumber = number; agent.LastName = "Tech " + number; agent.Active = true; agent.ActiveTechnician = true;
            agent.Save();
            return agent.ID;
        }

        /// <summary>A work order with one pending call for the equipment, saved through the work order.</summary>
        internal static CoSCWorkOrder NewCall(string number, int equipmentID, int customerID, int techID) {
            // The call is created from the work order's call list and then added to it; only
            // wo.Save writes it. Each call number also gets its own inserted call type. Tests take
            // both the work order's ID and Calls[0] from the returned object.
            var wo = SC.CreateWorkOrder();
            wo.WorkOrderNumber = "W" + number; wo.CustomerID = wo.BillToID = customerID; wo.TransDate = DateTime.Today;
            var call = wo.Calls.Create(equipmentID, customerID);
            call.CallNumber = number; call.TechnicianID = techID; call.Description = "Paper jam";
            // The call type is inserted on the fly and its returned ID set on the call, so the
            // code "CT" + number must be unused.
            call.CallTypeID = SC.InsertCallType(new CoSCCallType { CallType = "CT" + number, Description = "Repair", Active = true });
            wo.Calls.Add(call);
            wo.Save();
            return wo;
        }

        [Fact]
        public void WarrantyWizardGroupsTheCallsMaterialsByItemAndEquipment() {
            int cust = NewCustomer("C42W"), eq = NewEquipment("E42W", cust, NewItem("I42W"));
            CoSCCall call = NewCall("SC42W", eq, cust, NewTechnician("T42W")).Calls[0];
            int drum = NewItem("I42X"), fuser = NewItem("I42Y");
            var wizard = new CoSCEqWarrantyWizard();
            // Before any material is added, the wizard has nothing to show.
            Assert.False(wizard.DisplayWizard);
            // Each tuple is (item, quantity, invalid note), and a non-empty note marks the
            // material invalid through the fourth argument. There are two drum lines and one fuser
            // line.
            foreach (var (item, qty, invalid) in new[] { (drum, 1, ""), (drum, 2, ""), (fuser, 1, "No warranty set-up") }) {
                CoSCQReportMaterial m = call.Report.Materials.Create();
                m.ItemID = item; m.Quantity = qty; m.ConvFactor = 1;
                wizard.AddCallMaterial(ref m, ref call, false, invalid != "", "", invalid);
            }
            Assert.True(wizard.DisplayWizard);
            Assert.Equal(2, wizard.MaterialGroups.Count);
            CoSCEqWarrantyMaterialGroup drums = wizard.MaterialGroupItem(0), fusers = wizard.MaterialGroupItem(1);
            // The two drum lines merge into one group for this equipment with quantity 1 + 2 = 3,
            // selected by default. The fuser line that has a note stays unselected, is flagged
            // invalid and keeps its note.
            Assert.Equal((drum, eq, 3, true), (drums.ItemID, drums.EquipmentID, drums.Quantity, drums.Selected));
            Assert.Equal((false, true, "No warranty set-up"), (fusers.Selected, fusers.InvalidMaterialConfiguration, fusers.InvalidConfigurationNotes));
            // no warranty covers either part, so neither can be claimed
            Assert.True(drums.Locked && fusers.Locked);
        }

        /// <summary>
        /// Reads a call's status code straight from the calls table.
        /// </summary>
        static string CallStatus(int callID) => Connection.GetSingleDBValueString("Status", "SCCalls", "CallID = " + callID);

        [Fact]
        public void ServiceCallGoesFromScheduleToComplete() {
            int cust = NewCustomer("C44"), eq = NewEquipment("E44", cust, NewItem("I44")), tech = NewTechnician("T44");
            int call = NewCall("SC44", eq, cust, tech).Calls[0].ID;
            SC.ScheduleCall(call);
            // Scheduling sets the call's status to S.
            Assert.Equal("S", CallStatus(call));
            DateTime dispatched = DateTime.Today.AddHours(7);
            // Dispatching to the technician at 7:00 today sets the status to D. It also stamps the
            // dispatch date and the dispatcher on the call, which the reload checks.
            SC.PostDispatch(tech, call, dispatched);
            Assert.Equal("D", CallStatus(call));
            var loaded = SC.CreateCall();
            loaded.Load(call);
            Assert.Equal((dispatched, "Administrator"), (loaded.DispatchDate, loaded.Dispatcher));
            // Dispatch leaves a dispatch row pointing at a report labor row, and that labor ID is
            // what PostArrival updates.
            int labor = Connection.GetSingleDBValueInt("ReportLaborID", "SCDispatches", "CallID = " + call);
            DateTime arrived = DateTime.Today.AddHours(9);
            SC.PostArrival(call, arrived, labor);
            // The arrival time is stored on the report labor row, not on the call.
            Assert.Equal(arrived, Connection.GetSingleDBValueNZDateTime("ArrivalDate", "SCQReportLabors", "ReportLaborID = " + labor));
            SC.MarkCallComplete(call, DateTime.Now);
            Assert.Equal("CMP", CallStatus(call));
            // Completion sets the status to CMP and removes every dispatch row for the call.
            Assert.Equal(0, Connection.GetSingleDBValueInt("COUNT(*)", "SCDispatches", "CallID = " + call));
        }

        [Fact]
        public void CallHoldReleaseReassignAndCancel() {
            int cust = NewCustomer("C44B"), eq = NewEquipment("E44B", cust, NewItem("I44B"));
            int tech = NewTechnician("T44B"), other = NewTechnician("T44C");
            CoSCCall c = NewCall("SC44B", eq, cust, tech).Calls[0];
            var hold = CoConnection.Instance.SH.CreateOnHoldCode();
            hold.OnHoldCode = "H44"; hold.Description = "Waiting for parts";
            int holdID = hold.Save();
            // Placing the call on hold with the saved hold code sets the status to H.
            SC.OnHoldSetCall(c.ID, holdID, DateTime.Now);
            Assert.Equal("H", CallStatus(c.ID));
            int serviceHours = Basic.IDNull;
            // Releasing sets the status back to P. serviceHours starts as the null ID and is
            // passed by reference.
            SC.OnHoldReleaseCall(c.ID, "Admin", DateTime.Now, DateTime.Now, false, ref serviceHours);
            Assert.Equal("P", CallStatus(c.ID));

            // One dictionary per call, keyed by field name. With Undispatch set to No, the call
            // ends up dispatched (D) to the other technician, carrying the new description and
            // duration.
            var calls = new List<Dictionary<string, object>> { new Dictionary<string, object> {
                { "ID", c.ID }, { "Undispatch", "No" }, { "Description", "Paper jam, reassigned" }, { "EstDuration", 60 } } };
            SC.DispatchReassign(calls, other, null, c.ID, DateTime.Now, new List<Dictionary<string, object>>(), CoSC.ScheduleActionType.Unspecified, 60);
            // Reassignment writes the other technician onto the call row itself.
            Assert.Equal(other, Connection.GetSingleDBValueInt("TechnicianID", "SCCalls", "CallID = " + c.ID));
            Assert.Equal("D", CallStatus(c.ID));

            int cancel = SC.InsertCancelCode(new CoSCCancelCode { CancelCode = "X44", Description = "Customer fixed it", Active = true });
            // Cancelling with the new cancel code sets the status to X.
            SC.PostCancel(c.ID, cancel, DateTime.Now, "no longer needed");
            Assert.Equal("X", CallStatus(c.ID));
            // Scheduling a cancelled call must then throw an InformationalException.
            Assert.Throws<DG.Exceptions.InformationalException>(() => SC.ScheduleCall(c.ID));
        }

        /// <summary>A monthly service contract for one equipment at the given base rate, billed from the start date.</summary>
        internal static CoSCContract NewContract(string number, int customerID, int equipmentID, currency baseRate, DateTime start, bool accrue = false) {
            // Builds the setup chain a contract needs: a base distribution with one line sending
            // the whole amount (Distribution = 1) to the revenue account, plus an accrual account,
            // then a one-month billing cycle, then a contract code that uses both.
            var dist = new CoSCContractBaseDistribution { BaseDistributionCode = "D" + number, Description = "Base revenue", AllowAccruals = true };
            var line = dist.CreateContractCodeBase();
            // The base line carries both the revenue account and the accrual account that accruing
            // contracts post through.
            line.DistributionGLID = Account("4100", 16); line.Distribution = 1; line.BaseDistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase; line.AccrualGLID = Account("2400", 10);
            dist.BaseDistributions.Add(line);
            int distID = dist.Save();
            // The monthly cycle serves both billing and, when accrue is set, accruals.
            int monthly = SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "M" + number, Description = "Monthly", Months = 1 });
            var code = SC.CreateContractCode();
            code.ContractCode = "K" + number; code.Description = "Service"; code.Active = true;
            code.BaseDistributionCodeID = distID; code.BaseBillingCycleID = monthly;
            code.Save();

            var c = SC.CreateContract();
            c.ContractMajor = number; c.ContractCodeID = code.ContractCodeID; c.BaseDistributionCodeID = distID;
            c.CustomerID = c.BillToID = customerID;
            c.StartDate = start; c.ExpDate = start.AddYears(1); c.Activated = start;
            // Billing is last done on start and next due at start + 1 month. With accrue set, the
            // accrual dates follow the same pattern.
            c.BaseBillingCycleID = monthly; c.BaseRate = baseRate; c.BaseLastBillingDate = start; c.BaseNextBillingDate = start.AddMonths(1);
            if (accrue) { c.Accrual = true; c.BaseAccrualCycleID = monthly; c.BaseLastAccrualDate = start; c.BaseNextAccrualDate = start.AddMonths(1); }
            // One detail row ties the equipment to the contract from the same start date.
            var d = c.Details.Create();
            d.EquipmentID = equipmentID; d.StartDate = start;
            c.Details.Add(d);
            c.Save();
            return c;
        }

        [Fact]
        public void ContractSavesWithDetailAndLoadsBack() {
            int cust = NewCustomer("C46"), eq = NewEquipment("E46", cust, NewItem("I46"));
            CoSCContract c = NewContract("K46", cust, eq, 120m, new DateTime(2024, 1, 1));
            // Indexing SC.Contracts by ID reloads the contract, and the rate compares as currency.
            CoSCContract loaded = SC.Contracts[c.ContractID];
            Assert.Equal(("K46", (currency)120m, 1), (loaded.ContractMajor, loaded.BaseRate, loaded.Details.Count));
            Assert.Equal(eq, loaded.Details[0].EquipmentID);
        }

        [Fact]
        public void ContractLoadsByItsNumber() {
            int cust = NewCustomer("C46N"), eq = NewEquipment("E46N", cust, NewItem("I46N"));
            CoSCContract c = NewContract("K46N", cust, eq, 120m, new DateTime(2024, 1, 1));
            // The helper only sets ContractMajor, so the contract number is read from the table.
            // Indexing Contracts by that string must find the same contract.
            string number = Connection.GetSingleDBValueString("ContractNumber", "SCContracts", "ContractID = " + c.ContractID);
            Assert.Equal(c.ContractID, SC.Contracts[number].ContractID);
        }

        [Fact]
        public void RateScheduleCloneSavesTheDetailChangedOnIt() {
            var s = new CoSCRateSchedules { Schedule = "RS46", Description = "Yearly increase", Active = true };
            // One detail at billing cycle 12 with a rate increase of 3.
            var d = new CoSCRateSchedule { BillingCycleNumber = 12, RateIncreaseValue = 3 };
            s.Add(ref d);
            int id = s.Save();
            var loaded = new CoSCRateSchedules();
            loaded.Load(id);
            CoSCRateSchedules clone = loaded.Clone();
            clone.Item(0).RateIncreaseValue = 5;
            // The detail is marked dirty as well as changed before the clone is saved.
            clone.Item(0).IsDirty = true;
            clone.Save();
            // The value is read by the original schedule's ID, so saving the clone updated the
            // original schedule's detail row to 5.
            Assert.Equal(5, Connection.GetSingleDBValueDouble("RateIncreaseValue", "SCRateScheduleDetails", "ScheduleID = " + id));
        }

        [Fact]
        public void ContractBillingQueuesValidatesAndPostsTheBaseCharge() {
            int cust = NewCustomer("C47"), eq = NewEquipment("E47", cust, NewItem("I47"));
            // Billing starts on the first of the current month.
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            CoSCContract c = NewContract("K47", cust, eq, 150m, start);
            // The revenue balance is taken before posting, so the check can work by difference.
            double revenue = Balance(Account("4100", 16));
            // Queuing one contract returns a count of 1, and its queue row holds the 150 base
            // amount.
            Assert.Equal(1, SC.InsertAutoQBillings(start, Account("1200", 2), new List<int> { c.ContractID }));
            int billingID = Connection.GetSingleDBValueInt("BillingID", "SCQBillingContracts", "ContractID = " + c.ContractID);
            Assert.Equal((currency)150m, Connection.GetSingleDBValueCurrency("SELECT BaseAmount FROM SCQBillingContracts WHERE BillingID = " + billingID));
            // FROM and WHERE fragments that select this billing's queue rows; the queue methods
            // take them as SQL text.
            const string from = " FROM SCQBillings q INNER JOIN SCQBillingContracts qc ON qc.BillingID = q.BillingID ";
            string where = " WHERE q.BillingID = " + billingID;
            SC.ValidateBillingQueue(Basic.IDNull, from, where);
            // Validation moves the queue row to V.
            Assert.Equal("V", Connection.GetSingleDBValueString("Status", "SCQBillingContracts", "BillingID = " + billingID));
            SC.MoveValidatedToReady(from, where, start);
            // Moving to ready sets R.
            Assert.Equal("R", Connection.GetSingleDBValueString("Status", "SCQBillingContracts", "BillingID = " + billingID));
            CoGLPeriod p = CoConnection.Instance.AR.GetPostPeriod();
            int dp = CoConnection.Instance.GL.MakeDatePeriod(p, start);
            // The date period and post period for the start date come from the AR posting period.
            // Posting returns the number of billings posted, 1 here.
            Assert.Equal(1, SC.PostQBillingsToBillings(start, dp, CoConnection.Instance.GL.MakePostPeriod(p, dp), "B47", from, where, 6, false));
            int invoiceID = Connection.GetSingleDBValueInt("InvoiceID", "SCBillingContracts", "ContractID = " + c.ContractID);
            Assert.Equal((currency)150m, Connection.GetSingleDBValueCurrency("SELECT Total FROM ARInvoices WHERE InvoiceID = " + invoiceID));
            // The next billing date was start + 1 month, and one posted cycle advances it to start
            // + 2 months.
            Assert.Equal(start.AddMonths(2), SC.Contracts[c.ContractID].BaseNextBillingDate);
            // The revenue balance falls by 150, the amount the invoice posts to it.
            Assert.Equal(revenue - 150, Balance(Account("4100", 16)));
        }

        /// <summary>
        /// The same join as in the single billing test, shared by Bill and the later tests; callers
        /// add a WHERE on qc.ContractID.
        /// </summary>
        const string QFrom = " FROM SCQBillings q INNER JOIN SCQBillingContracts qc ON qc.BillingID = q.BillingID ";

        /// <summary>
        /// Turns a date into the (date period, post period) pair the posting methods take, both
        /// computed from the AR posting period.
        /// </summary>
        static (int dp, int period) Periods(DateTime date) {
            CoGLPeriod p = CoConnection.Instance.AR.GetPostPeriod();
            int dp = CoConnection.Instance.GL.MakeDatePeriod(p, date);
            return (dp, CoConnection.Instance.GL.MakePostPeriod(p, dp));
        }

        /// <summary>Bills the contract on the date through the queue; returns the invoice.</summary>
        internal static int Bill(int contractID, DateTime date) {
            // The steps run in the order the queue needs: insert, refresh meters, validate, move
            // to ready, then post, each limited to this contract's queue rows.
            SC.InsertAutoQBillings(date, Account("1200", 2), new List<int> { contractID });
            string where = " WHERE qc.ContractID = " + contractID;
            SC.RefreshMeters(Basic.IDNull, QFrom, where);
            SC.ValidateBillingQueue(Basic.IDNull, QFrom, where);
            SC.MoveValidatedToReady(QFrom, where, date);
            var (dp, period) = Periods(date);
            SC.PostQBillingsToBillings(date, dp, period, "B", QFrom, where, 6, false);
            // MAX picks the newest invoice when the contract has already been billed before.
            return Connection.GetSingleDBValueInt("SELECT MAX(InvoiceID) FROM SCBillingContracts WHERE ContractID = " + contractID);
        }

        /// <summary>
        /// Reads an account's balance. In these tests revenue and deferred accounts fall by the
        /// amounts posted to them.
        /// </summary>
        static double Balance(int glid) => Connection.GetSingleDBValueNZDouble("Balance", "GLAccounts", "AccountID = " + glid);

        [Fact]
        public void AccrualMovesTheBilledBaseFromDeferredToRevenue() {
            int cust = NewCustomer("C48"), eq = NewEquipment("E48", cust, NewItem("I48"));
            // Start is the first of the previous month, so the accrual run dated start + 1 month
            // falls on the first of the current month.
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            CoSCContract c = NewContract("K48", cust, eq, 90m, start, true);
            double deferred = Balance(Account("2400", 10)), revenue = Balance(Account("4100", 16));
            Bill(c.ContractID, start);
            // Billing the 90 base posts it to the deferred account, lowering that balance by 90,
            // and records 90 as unearned on the contract.
            Assert.Equal(deferred - 90, Balance(Account("2400", 10)));
            Assert.Equal((currency)90m, Connection.GetSingleDBValueCurrency("SELECT UnearnedBalance FROM SCContracts WHERE ContractID = " + c.ContractID));

            // Queuing the accrual for one contract at start + 1 month returns a count of 1.
            Assert.Equal(1, SC.InsertAutoQAccruals(start.AddMonths(1), new List<int> { c.ContractID }));
            var (dp, period) = Periods(start.AddMonths(1));
            Assert.Equal(1, SC.PostQAccrualsToAccruals(start.AddMonths(1), dp, period, "A48"));
            // Accruing one month moves the 90 out: deferred returns to its starting balance,
            // revenue falls by 90, and the unearned balance reaches 0.
            Assert.Equal((deferred, revenue - 90), (Balance(Account("2400", 10)), Balance(Account("4100", 16))));
            Assert.Equal((currency)0m, Connection.GetSingleDBValueCurrency("SELECT UnearnedBalance FROM SCContracts WHERE ContractID = " + c.ContractID));
            // The next accrual date advances from start + 1 month to start + 2 months.
            Assert.Equal(start.AddMonths(2), SC.Contracts[c.ContractID].BaseNextAccrualDate);
        }

        [Fact]
        public void RenewalStartsAccrualsOnTheSetDayOfTheMonth() {
            int cust = NewCustomer("C48R"), eq = NewEquipment("E48R", cust, NewItem("I48R"));
            // The contract is reloaded through SC.Contracts before it is renewed.
            CoSCContract c = SC.Contracts[NewContract("K48R", cust, eq, 90m, new DateTime(2024, 1, 1), true).ContractID];
            // With AccrualStartDay 7, renewing a contract that ran from 1 January 2024 to 1
            // January 2025 starts accruals on 7 January 2025. The finally block puts the setting
            // back to 0.
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SC, "AccrualStartDay", 7);
            try {
                c.Renew();
                Assert.Equal(new DateTime(2025, 1, 7), c.BaseLastAccrualDate);
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SC, "AccrualStartDay", 0);
            }
        }

        [Fact]
        public void ServiceReportLaborBillsThroughTheWorkOrder() {
            int cust = NewCustomer("C45"), eq = NewEquipment("E45", cust, NewItem("I45")), tech = NewTechnician("T45");
            CoSCWorkOrder wo = NewCall("SC45", eq, cust, tech);
            var accounts = new CoSCBillingAccountCode { BillingAccountCode = "BA45", Description = "Service revenue", LaborGLID = Account("4200", 16) };
            // The labor GL account reaches the call through the bill code's billing account code.
            var bc = new CoSCBillCode { BillCode = "BC45", Description = "Time and materials", LaborRate = 80m, Active = true, BillingAccountCodeID = accounts.Save() };
            CoSCCall call = wo.Calls[0];
            call.BillCodeID = SC.InsertBillCode(bc);
            CoSCQReportLabor labor = call.Report.Labors.Create(tech, bc, call.CallTypeID);
            DateTime wednesday = new DateTime(2024, 1, 10);
            // Labor runs on 10 January 2024: dispatched at 8:00, arrived at 9:00, departed at
            // 11:00, with LaborHours set to 2 directly.
            labor.DispatchDate = wednesday.AddHours(8); labor.ArrivalDate = wednesday.AddHours(9); labor.DepartureDate = wednesday.AddHours(11);
            labor.LaborHours = 2;
            call.Report.Labors.Add(labor);
            call.TempStatus = "OKB";
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.SettingsAR, "ARGLID", Account("1200", 2));
            double revenue = Balance(Account("4200", 16));
            // SaveAndBill returns the report bill group ID, which leads to the invoice.
            int group = wo.SaveAndBill(CoConnection.Instance.AR.GetPostPeriod(), DateTime.Today);
            Assert.True(group > 0);
            int invoiceID = Connection.GetSingleDBValueInt("InvoiceID", "SCReportBillGroups", "ReportBillGroupID = " + group);
            // The invoice totals 2 hours × 80 = 160.
            Assert.Equal((currency)160m, Connection.GetSingleDBValueCurrency("SELECT Total FROM ARInvoices WHERE InvoiceID = " + invoiceID));
            // The labor revenue account falls by the same 160, and the call's status becomes I.
            Assert.Equal(revenue - 160, Balance(Account("4200", 16)));
            Assert.Equal("I", CallStatus(call.ID));
        }

        [Fact]
        public void BillableMileageByCustomerDistanceIsTheCustomersMiles() {
            var customer = CoConnection.Instance.AR.CreateCustomer();
            // The customer is 25 miles away. The dispatcher setting switched on below makes that
            // distance the default billable mileage.
            customer.CustomerNumber = "C45M"; customer.CustomerName = "Customer C45M"; customer.Miles = 25;
            customer.Save();
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_DISPATCHER, "DefaultMileageToCustomersDistance", 1);
            CoDBUtilities.ClientRegistry.ClearCache();
            try {
                var labor = new CoSCQReportLabor();
                double mileage = 0, billable = 0;
                // no travel time yet, so nothing is billable
                labor.CalcMileage(customer.CustomerID, 100, 140, ref mileage, ref billable, false, false);
                // Readings of 100 and 140 give 40 miles driven.
                Assert.Equal((40.0, 0.0), (mileage, billable));
                labor.CalcMileage(customer.CustomerID, 100, 140, ref mileage, ref billable, false, true);
                // With the last flag true, billable becomes the customer's 25 miles rather than
                // the 40 driven.
                Assert.Equal((40.0, 25.0), (mileage, billable));
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_DISPATCHER, "DefaultMileageToCustomersDistance", 0);
                CoDBUtilities.ClientRegistry.ClearCache();
            }
        }

        [Fact]
        public void WorkOrderSavesItsCallsAndACallMovesToAnotherWorkOrder() {
            int cust = NewCustomer("C49"), eq = NewEquipment("E49", cust, NewItem("I49")), tech = NewTechnician("T49");
            CoSCWorkOrder wo = NewCall("SC49", eq, cust, tech);
            // A second call on the same work order reuses the first call's type.
            var second = wo.Calls.Create(eq, cust);
            second.CallNumber = "SC49B"; second.TechnicianID = tech; second.CallTypeID = wo.Calls[0].CallTypeID; second.Description = "Toner";
            wo.Calls.Add(second);
            wo.Remarks = "Two visits";
            wo.Save();
            CoSCWorkOrder loaded = SC.WorkOrders.Item(wo.ID);
            // Reloading by ID returns the number "W" + call number, the remarks and both calls.
            Assert.Equal(("WSC49", "Two visits", 2), (loaded.WorkOrderNumber, loaded.Remarks, loaded.Calls.Count));

            CoSCWorkOrder other = NewCall("SC49C", eq, cust, tech);
            // Moving the second call repoints its WorkOrderID to the other work order, so the
            // first is left with one call.
            SC.ChangeWorkOrderID(second.ID, other.ID);
            Assert.Equal(other.ID, Connection.GetSingleDBValueInt("WorkOrderID", "SCCalls", "CallID = " + second.ID));
            Assert.Equal(1, SC.WorkOrders.Item(wo.ID).Calls.Count);
        }

        [Fact]
        public void PreviewsCountTheCyclesDueByTheCutoff() {
            int cust = NewCustomer("C47P"), eq = NewEquipment("E47P", cust, NewItem("I47P"));
            DateTime start = new DateTime(2024, 1, 1);
            CoSCContract c = NewContract("K47P", cust, eq, 100m, start, true);
            // The cutoff is start + 2 months and the next billing date is start + 1 month. The
            // preview splits the base between contract and equipment amounts, and their sum of 300
            // is three cycles of 100.
            CoSCBillingContract billing = SC.PreviewCalcBillingForContract(SC.Contracts[c.ContractID], start.AddMonths(2));
            Assert.Equal(300.0, (double)billing.BaseAmount + (double)billing.Equipments[0].BaseAmount);
            CoSCBillingContract accrual = SC.PreviewCalcAccrualForContract(SC.Contracts[c.ContractID], start.AddMonths(2));
            // The accrual preview to the same cutoff gives 200, two cycles of 100.
            Assert.Equal((currency)200m, accrual.AccrualBaseAmount);
        }

        [Fact]
        public void VoidedBillingCreditsTheInvoiceAndResetsTheContract() {
            int cust = NewCustomer("C47V"), eq = NewEquipment("E47V", cust, NewItem("I47V"));
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            CoSCContract c = NewContract("K47V", cust, eq, 70m, start);
            double revenue = Balance(Account("4100", 16));
            int invoiceID = Bill(c.ContractID, start);
            // Voiding with the credit flag returns the credit invoice's ID. The credit totals -70,
            // and the revenue balance returns to its value before billing.
            int creditID = SC.VoidBilling(invoiceID, true, Periods(start).period, null, start, "Billed in error", "");
            Assert.Equal((currency)(-70m), Connection.GetSingleDBValueCurrency("SELECT Total FROM ARInvoices WHERE InvoiceID = " + creditID));
            Assert.Equal(revenue, Balance(Account("4100", 16)));
            // The contract's next billing date goes back to start + 1 month, as before it was
            // billed.
            Assert.Equal(start.AddMonths(1), SC.Contracts[c.ContractID].BaseNextBillingDate);
        }

        [Fact]
        public void ContractMeterGroupKeepsItsMetersAndOverageTiers() {
            int eq = NewMeteredEquipment("E46M", out int meterID);
            int cust = Connection.GetSingleDBValueInt("CustomerID", "SCEquipments", "EquipmentID = " + eq);
            CoSCContract c = NewContract("K46M", cust, eq, 50m, new DateTime(2024, 1, 1));
            // The group covers 1000 copies with a credit rate of 0. Its single meter row links the
            // contract's detail to the equipment's meter.
            var group = new CoSCContractMeterGroup { ContractMeterGroup = "MG46", Description = "Black copies", CoveredCopies = 1000, CreditRate = 0 };
            group.Meters.Add(new CoSCContractDetailMeter { ContractDetail = c.Details[0], ContractDetailID = c.Details[0].ContractDetailID, EquipmentID = eq, MeterID = meterID, Active = true });
            // Counts are recalculated after the meter list changes and before the group is added
            // to the contract.
            group.Meters.ReCalculateCounts();
            // Two overage tiers: one ending at 5000 at 0.02, then one with RangeEnding 0 at 0.015.
            group.Overages.Add(new CoSCContractMeterGroupOverage { DetailID = 1, RangeEnding = 5000, Rate = 0.02 });
            group.Overages.Add(new CoSCContractMeterGroupOverage { DetailID = 2, RangeEnding = 0, Rate = 0.015 });
            c.ContractMeterGroups.Add(group);
            c.Save();
            CoSCContractMeterGroup loaded = SC.Contracts[c.ContractID].ContractMeterGroups[0];
            // Reloading through SC.Contracts must keep the name, the covered copies, one meter and
            // both tiers, with the second tier's rate of 0.015.
            Assert.Equal(("MG46", 1000.0, 1, 2), (loaded.ContractMeterGroup, loaded.CoveredCopies, loaded.Meters.Count, loaded.Overages.Count));
            Assert.Equal((meterID, 0.015), (loaded.Meters[0].MeterID, loaded.Overages[1].Rate));
        }

        [Fact]
        public void ContractMeterGroupKeepsItsOtherTiersWhenOneIsRemoved() {
            int eq = NewMeteredEquipment("E46T", out int meterID);
            int cust = Connection.GetSingleDBValueInt("CustomerID", "SCEquipments", "EquipmentID = " + eq);
            CoSCContract c = NewContract("K46T", cust, eq, 50m, new DateTime(2024, 1, 1));
            var group = new CoSCContractMeterGroup { ContractMeterGroup = "MG46T", Description = "Black copies", CoveredCopies = 1000, CreditRate = 0 };
            group.Meters.Add(new CoSCContractDetailMeter { ContractDetail = c.Details[0], ContractDetailID = c.Details[0].ContractDetailID, EquipmentID = eq, MeterID = meterID, Active = true });
            group.Meters.ReCalculateCounts();
            group.Overages.Add(new CoSCContractMeterGroupOverage { DetailID = 1, RangeEnding = 5000, Rate = 0.02 });
            group.Overages.Add(new CoSCContractMeterGroupOverage { DetailID = 2, RangeEnding = 0, Rate = 0.015 });
            c.ContractMeterGroups.Add(group);
            c.Save();
            CoSCContract loaded = SC.Contracts[c.ContractID];
            // Remove(1) drops the second tier, and after saving, the reloaded group keeps only the
            // 5000 / 0.02 tier.
            loaded.ContractMeterGroups[0].Overages.Remove(1);
            loaded.Save();
            CoSCContractMeterGroup reloaded = SC.Contracts[c.ContractID].ContractMeterGroups[0];
            Assert.Equal(1, reloaded.Overages.Count);
            Assert.Equal((5000.0, 0.02), (reloaded.Overages[0].RangeEnding, reloaded.Overages[0].Rate));
        }

        [Fact]
        public void AmortizationLastRowPaysOffTheBalance() {
            var schedule = new CoSCContractAmortization();
            DateTime start = new DateTime(2024, 1, 1);
            // 1000 at 12% a year, three payments of 340: the rows pay 330 and 333.30 of principal
            schedule.CalculateAmortizationSchedule(start, start, start, 0, 3, 0.12, 340m, 1000m, Basic.DateNull);
            Assert.Equal(3, schedule.Details.Count);
            // The last row's principal is the balance left after the first two rows, 1000 - 330 -
            // 333.30 = 336.70, so its balance ends at 0.
            Assert.Equal(((currency)336.70m, (currency)3.30m, (currency)0m),
                (schedule.Details[2].PrincipalAmount, schedule.Details[2].InterestAmount, schedule.Details[2].BalanceAmount));
        }

        [Fact]
        public void CreditMiscChargeCappedAtItsMaximumSplitsTheCapOverItsCycles() {
            // The credit of -150 has a maximum of 100, and the maximum is marked as set.
            var mc = new CoSCBillingContractMiscCharge { Amount = -150m, PercentMaximumAmount = 100m, PercentMaximumAmountIsSet = true };
            mc.CycleCharges.Add(new CoSCBillingContractMiscChargeCycleCharge { Amount = -100m });
            mc.CycleCharges.Add(new CoSCBillingContractMiscChargeCycleCharge { Amount = -50m });
            mc.ApplyMinMaxLogic(true);
            // The total is capped to -100, and the cap is shared across the cycles in proportion
            // to their amounts: -100 × 100/150 = -66.67 and -100 × 50/150 = -33.33.
            Assert.Equal(((currency)(-100m), (currency)(-66.67m), (currency)(-33.33m)), (mc.Amount, mc.CycleCharges[0].Amount, mc.CycleCharges[1].Amount));
        }

        [Fact]
        public void ContractAdjustmentAndBillGroupRideOnTheBilling() {
            int cust = NewCustomer("C46A"), eq = NewEquipment("E46A", cust, NewItem("I46A"));
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var adj = SC.CreateContractAdjustmentCode();
            // The fee is 10% of the base, capped at 1000, and posts to its own GL account.
            adj.ContractAdjCode = "ADJ46"; adj.Description = "Service fee"; adj.BasePercent = 0.1; adj.BaseMaximumFee = 1000m; adj.BaseGLID = Account("4300", 16);
            adj.Save();
            var group = SC.CreateContractBillGroup();
            group.BillGroup = "BG46"; group.Description = "Monthly group";
            int groupID = SC.InsertContractBillGroup(group);
            CoSCContract c = NewContract("K46A", cust, eq, 200m, start);
            // The adjustment code and bill group are set after NewContract has already saved the
            // contract, so a second Save stores them.
            c.ContractAdjCodeID = adj.ContractAdjCodeID; c.BillGroupID = groupID;
            c.Save();
            double fees = Balance(Account("4300", 16));
            int invoiceID = Bill(c.ContractID, start);
            // A base of 200 plus the 10% fee of 20 gives an invoice of 220; the 1000 maximum does
            // not come into play.
            Assert.Equal((currency)220m, Connection.GetSingleDBValueCurrency("SELECT Total FROM ARInvoices WHERE InvoiceID = " + invoiceID));
            // The fee account falls by the 20 fee.
            Assert.Equal(fees - 20, Balance(Account("4300", 16)));
            Assert.Equal(groupID, SC.Contracts[c.ContractID].BillGroupID);
        }

        /// <summary>A monthly contract whose meter group covers 500 copies a month and bills more at 0.01 a copy.</summary>
        static CoSCContract NewOverageContract(string number, DateTime start, out int eq) {
            // Builds on NewMeteredEquipment and NewContract. The customer is read from the
            // equipment row because NewMeteredEquipment creates its own customer.
            eq = NewMeteredEquipment("E" + number, out int meterID);
            int cust = Connection.GetSingleDBValueInt("CustomerID", "SCEquipments", "EquipmentID = " + eq);
            CoSCContract c = NewContract("K" + number, cust, eq, 40m, start);
            // The overage cycle mirrors the base monthly cycle, with dates starting at start and
            // start + 1 month.
            c.OverageBillingCycleID = c.BaseBillingCycleID; c.OverageLastBillingDate = start; c.OverageNextBillingDate = start.AddMonths(1);
            var overageCode = new CoSCContractOvgDistCode { ContractOvgType = "OV" + number, Description = "Copy overage", Active = true };
            CoSCContractOvgDist line = overageCode.CreateContractOvgTypeDistribution();
            // The overage distribution sends the whole overage amount to its own revenue account.
            line.DistributionGLID = Account("4500", 16); line.Distribution = 1;
            overageCode.OverageDistributions.Add(line);
            overageCode.Save();
            var group = new CoSCContractMeterGroup { ContractMeterGroup = "MG" + number, Description = "Copies", CoveredCopies = 500, OverageDistID = overageCode.ContractOvgTypeID,
                OverageMethodID = (int)Types.BillingContractOverageMethod.USED_SUBTRACT_COVERED };
            group.Meters.Add(new CoSCContractDetailMeter { ContractDetail = c.Details[0], ContractDetailID = c.Details[0].ContractDetailID, EquipmentID = eq, MeterID = meterID, Active = true });
            group.Meters.ReCalculateCounts();
            group.Overages.Add(new CoSCContractMeterGroupOverage { DetailID = 1, RangeEnding = 0, Rate = 0.01 });
            c.ContractMeterGroups.Add(group);
            c.Save();
            return c;
        }

        [Fact]
        public void OverageWithoutAReadingWaitsUntilItsWarningIsOverridden() {
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            CoSCContract c = NewOverageContract("47W", start, out _);
            SC.InsertAutoQBillings(start.AddMonths(1), Account("1200", 2), new List<int> { c.ContractID });
            string where = " WHERE qc.ContractID = " + c.ContractID;
            SC.ValidateBillingQueue(Basic.IDNull, QFrom, where);
            // No reading exists for the meter, so validation leaves the queue row at W rather than
            // V.
            Assert.Equal("W", Connection.GetSingleDBValueString("Status", "SCQBillingContracts", "ContractID = " + c.ContractID));
            SC.OverrideWarningsInBillingQueue(QFrom, where);
            // Overriding warnings moves the row on to V.
            Assert.Equal("V", Connection.GetSingleDBValueString("Status", "SCQBillingContracts", "ContractID = " + c.ContractID));
        }

        [Fact]
        public void OverageBillsTheCopiesBeyondTheCovered() {
            // Start is the first of the month two months back. Readings are taken at start, start
            // + 1 month and start + 2 months.
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-2);
            CoSCContract c = NewOverageContract("47O", start, out int eq);
            Read(eq, start, 1000);
            Read(eq, start.AddMonths(1), 2600);
            double revenue = Balance(Account("4500", 16));
            int invoiceID = Bill(c.ContractID, start.AddMonths(1));
            // First run: 2600 - 1000 = 1600 copies, minus 500 covered, leaves 1100 over at 0.01 =
            // 11. That amount posts to the overage account and sums on the invoice's billing rows.
            Assert.Equal(revenue - 11, Balance(Account("4500", 16)));
            Assert.Equal((currency)11m, Connection.GetSingleDBValueCurrency("SELECT SUM(OverageAmount) FROM SCBillingContracts WHERE InvoiceID = " + invoiceID));
            // the next run bills the next month's base at the contract's rate and the copies since the last reading
            Read(eq, start.AddMonths(2), 3700);
            invoiceID = Bill(c.ContractID, start.AddMonths(2));
            // Second run: 3700 - 2600 = 1100 copies, minus 500 covered, leaves 600 over at 0.01 =
            // 6, plus the 40 base = 46.
            Assert.Equal((currency)46m, Connection.GetSingleDBValueCurrency("SELECT Total FROM ARInvoices WHERE InvoiceID = " + invoiceID));
        }
            [Fact]
        public void ProposalContractPostsToAProposalThenToABillingFromIt() {
            int cust = NewCustomer("C47Q"), eq = NewEquipment("E47Q", cust, NewItem("I47Q"));
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            CoSCContract c = NewContract("K47Q", cust, eq, 80m, start);
            // Marking the contract as a proposal sends its ready billing to proposals instead of
            // invoices.
            c.ContractStatusID = (int)CoSCContracts.contractStatusEnum.csProposal;
            c.Save();
            SC.InsertAutoQBillings(start, Account("1200", 2), new List<int> { c.ContractID });
            string where = " WHERE qc.ContractID = " + c.ContractID;
            SC.ValidateBillingQueue(Basic.IDNull, QFrom, where);
            SC.MoveValidatedToReady(QFrom, where, start);
            // No record qualifies for direct posting to billings, while one record qualifies for
            // proposals.
            Assert.Empty(SC.GetProgressIndicatorRecordsForPostQBillingsToBillings(QFrom, where, 10));
            var records = SC.GetProgressIndicatorRecordsForPostQBillingsToProposals(QFrom, where, 10);
            // Posting the proposal records returns a count of 1.
            Assert.Equal(1, SC.PostQBillingsToProposals(start, "P47", records, null));
            int billingID = records[0].ID;
            int proposalID = Connection.GetSingleDBValueInt("ProposalID", "SCProposals", "BillingID = " + billingID);
            Assert.Equal(c.ContractID, Connection.GetSingleDBValueInt("ContractID", "SCProposalContracts", "ProposalID = " + proposalID));
            // The proposal row links back to the billing and lists the contract, and the queue
            // billing records the proposal's ID.
            Assert.Equal(proposalID, Connection.GetSingleDBValueInt("ProposalID", "SCQBillings", "BillingID = " + billingID));

            var (dp, period) = Periods(start);
            // Posting again with the proposal flag and the same records turns the proposal into an
            // invoice.
            int invoiceID = SC.PostQBillingsToBillings(start, dp, period, "B47Q", QFrom, where, 6, true, records, null);
            Assert.Equal(1, invoiceID);
            // The invoice is found through the proposal row. It carries the 80 base, and its
            // description begins with the proposal-origin text.
            invoiceID = Connection.GetSingleDBValueInt("InvoiceID", "SCProposals", "ProposalID = " + proposalID);
            Assert.Equal((currency)80m, Connection.GetSingleDBValueCurrency("SELECT Total FROM ARInvoices WHERE InvoiceID = " + invoiceID));
            Assert.StartsWith("Originated from Proposal: ", Connection.GetSingleDBValueString("Description", "ARInvoices", "InvoiceID = " + invoiceID));
            Assert.Equal(6, SC.Contracts[c.ContractID].ContractStatusID);
        }
    }
}
