using System;
using DG.DB;
using DG.EA.BL;
using DG.EA.BL.services;
using Xunit;
using Basic = DG.DB.Utils.Basic;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class SCTests {
        static CoSC SC => CoConnection.Instance.SC;

        internal static int NewCustomer(string number) {
            var c = CoConnection.Instance.AR.CreateCustomer();
            c.CustomerNumber = number; c.CustomerName = "Customer " + number; c.Address = "1 Main St"; c.City = "Springfield";
            c.Save();
            return c.CustomerID;
        }

        internal static int NewItem(string item) {
            var i = CoConnection.Instance.IC.CreateItem();
            i.Item = item; i.Description = "Item " + item;
            i.Save();
            return i.ItemID;
        }

        internal static int NewEquipment(string number, int customerID, int itemID) {
            var e = SC.CreateEquipment();
            e.EquipmentNumber = number; e.CustomerID = customerID; e.BillToID = customerID; e.ItemID = itemID; e.Active = true;
            return e.Save();
        }

        [Fact]
        public void ServiceCodesInsertUpdateAndDelete() {
            int cycle = SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "Q41", Description = "Quarter", Months = 3 });
            Assert.Equal(new DateTime(2024, 4, 15), SC.AddBillingCycleToDate(new DateTime(2024, 1, 15), cycle));

            var ct = SC.CreateCallType();
            ct.CallType = "CT41"; ct.Description = "Repair"; ct.EstDuration = 90;
            int ctID = SC.InsertCallType(ct);
            ct.Description = "Repair call";
            SC.UpdateCallType(ctID, ct);
            var loaded = SC.CreateCallType();
            loaded.Load(ctID);
            Assert.Equal(("CT41", "Repair call", 90), (loaded.CallType, loaded.Description, loaded.EstDuration));

            int pc = SC.InsertProblemCode(new CoSCProblemCode { ProblemCode = "PC41", Description = "Jam", Active = true });
            var problem = new CoSCProblemCode();
            problem.Load(pc);
            Assert.Equal("Jam", problem.Description);

            SC.InsertTerritory(new CoSCTerritory { Territory = "T41", Description = "North", Active = true });
            Assert.NotEqual(Basic.IDNull, CoSCTerritory.GetIDForNumber("T41"));

            int bc = SC.InsertBillCode(new CoSCBillCode { BillCode = "BC41", Description = "Standard", LaborRate = 75m, Active = true });
            Assert.Equal(bc, CoSCBillCode.GetIDForNumber("BC41"));

            SC.DeleteCallType(ctID);
            loaded = SC.CreateCallType();
            loaded.Load(ctID);
            Assert.Equal(string.Empty, loaded.CallType);
        }

        [Fact]
        public void EquipmentSavesAndLoadsWithRemarksLocationAndCondition() {
            int cust = NewCustomer("C42"), item = NewItem("I42");
            int cond = new CoSCEquipmentCondition { Name = "Good42", Description = "Good" }.Save();
            var e = SC.CreateEquipment();
            e.EquipmentNumber = "E42"; e.CustomerID = cust; e.BillToID = cust; e.ItemID = item; e.SerialNumber = "S42"; e.Active = true;
            int id = e.Save();
            Assert.Equal(id, CoSCEquipment.GetIDForNumber("E42"));
            SC.UpdateEquipmentRemarks(id, "Needs toner");
            SC.UpdateEquipmentLocation(id, "2nd floor");
            SC.UpdateEquipmentAddresses(cust, new CoAddress { Street = "9 Elm St", City = "Shelbyville" });
            var loaded = SC.CreateEquipment();
            loaded.Load(id);
            Assert.Equal(("I42", "S42", "Needs toner", "2nd floor", "9 Elm St", "Shelbyville"),
                (loaded.Item, loaded.SerialNumber, loaded.Remarks, loaded.Location, loaded.Address, loaded.City));
            var condition = new CoSCEquipmentCondition();
            condition.Load(cond);
            Assert.Equal("Good42", condition.Name);
        }

        internal static int NewMeteredEquipment(string number, out int meterID) {
            var type = new CoMTMeterType { MeterType = "BW" + number, Description = "Black and white", Active = true };
            var e = SC.CreateEquipment();
            e.EquipmentNumber = number; e.CustomerID = e.BillToID = NewCustomer("C" + number); e.ItemID = NewItem("I" + number); e.Active = true;
            var meter = new CoMTMeter { MeterTypeID = type.Save(), Description = "Total", IsDefault = true, Active = true, MeterDigits = 6, AvgMonthlyVolume3Mo = 3025, IncludeInMeterRequests = true };
            e.get_Meters().Add(meter);
            int id = e.Save();
            meterID = meter.ID;
            return id;
        }

        internal static void Read(int equipmentID, DateTime date, double display) {
            var g = new CoMTMeterReadingGroup();
            g.LoadNewByEquipment(equipmentID);
            g.ReadingDate = date; g.MeterSourceID = (int)CoSCEnums.MTMeterSource.ServiceCall;
            g[0].Display = display;
            Assert.True(g.Save() > 0);
        }

        [Fact]
        public void MeterReadingsGiveUsageAndEstimates() {
            int eq = NewMeteredEquipment("E43", out _);
            Read(eq, new DateTime(2024, 1, 1), 1000);
            Read(eq, new DateTime(2024, 2, 1), 1600);
            var service = new MeterReadingService(eq);
            Assert.Equal(600, service.GetUsage(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1)));
            Assert.Equal(2600, service.GetMeterReadingForDate(new DateTime(2024, 2, 11)));
            var request = new CoMTMeterReadingRequest();
            Results data = request.GetMeterRequestData(new[] { eq }, "meters@example.com", 0, true);
            string body = request.GetRequestMessage(data._InternalRs);
            Assert.Contains("E43", body);
            Assert.Contains("1600", body);
        }
    }
}