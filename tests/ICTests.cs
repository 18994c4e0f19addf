/*
 * These are integration tests of the inventory module. They run against the live database reached
 * through CoConnection.Instance. Static helpers create uniquely numbered units, categories, GL
 * accounts, branches, warehouses with two bins, items, and posted one-line journals. Each test
 * combines these helpers and checks the outcome two ways: through the business objects, and by
 * reading table columns directly with Connection queries. Tests that turn on multiple balance
 * sheets write the registry flag and replace CoConnection.Instance.GL with a new CoGL. In finally
 * they write 0 back and replace the GL object again, so later tests start from the flag being off.
 */
using System;
using DG.DB;
using DG.EA.BL;
using DG.EA.BL.services;
using DG.Utils;
using Xunit;
using Basic = DG.DB.Utils.Basic;

namespace DG.EA.Tests {
    /// <summary>
    /// xUnit runs the classes of one collection one after another rather than in parallel. This
    /// matters because these tests change shared state: the registry flag and the GL object held by
    /// CoConnection.Instance.
    /// </summary>
    [Collection("Company")]
    public class ICTests {
        /// <summary>
        /// IC is read from CoConnection.Instance on every use, so it always reflects the instance
        /// the connection currently holds.
        /// </summary>
        static CoIC IC => CoConnection.Instance.IC;
        /// <summary>
        /// _seq is a counter shared by all tests in the process. It makes names unique, and the
        /// work order and service report tests also build their hand-inserted row IDs from it.
        /// </summary>
        static int _seq;
        /// <summary>
        /// Uniq joins the prefix, the time of day down to hundredths of a second, and the
        /// incremented counter. For example, "WH" at 14:30:25.17 with counter 3 gives
        /// "WH143025173". The counter keeps two names made in the same hundredth of a second apart.
        /// </summary>
        static string Uniq(string prefix) => prefix + DateTime.Now.ToString("HHmmssff") + (++_seq);

        /// <summary>
        /// NewUnit saves an active unit whose description repeats its generated code, then returns
        /// the ID the save assigned.
        /// </summary>
        static int NewUnit(string prefix) {
            CoICUnit u = IC.Units.Create();
            u.TextID = Uniq(prefix); u.Description = "Unit " + u.TextID; u.Active = true;
            u.Save();
            return u.ID;
        }

        static int NewCategory() {
            CoICCategory c = IC.CreateCategory();
            c.Category = Uniq("CAT"); c.Description = "Category"; c.Active = true;
            // InsertCategory returns the new CategoryID, which the tests pass on as an item's
            // CategoryID.
            return IC.InsertCategory(c);
        }

        /// <summary>
        /// typeID is stored unchanged as AccountTypeID. The ID returned by InsertAccount is what
        /// the tests use as a GL ID and later read balances for.
        /// </summary>
        static int NewAccount(int typeID) {
            CoGLAccount a = CoConnection.Instance.GL.CreateAccount();
            a.AccountNumber = Uniq("IC"); a.AccountName = "IC account " + a.AccountNumber; a.AccountTypeID = typeID;
            return CoConnection.Instance.GL.InsertAccount(a);
        }

        static int NewBranch() {
            CoGLBranch b = CoConnection.Instance.GL.CreateBranch();
            b.BranchNumber = Uniq("BR"); b.BranchName = "Branch " + b.BranchNumber;
            // The value returned by Save is used as the new branch's ID.
            return b.Save();
        }

        /// <summary>
        /// Balance reads the Balance column of GLAccounts straight from the table, so the
        /// assertions see what posting wrote, not a cached object.
        /// </summary>
        static double Balance(int glID) => Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + glID);

        /// <summary>
        /// The warehouse is saved first because its bins need a WarehouseID. Two bins are then
        /// made: stock type 1 becomes the default standard bin and stock type 2 the default
        /// defective bin. Both are set on a copy freshly fetched from IC.Warehouses, which is saved
        /// again and returned.
        /// </summary>
        static CoICWarehouse NewWarehouse(out int standardBin, out int defectiveBin, int branchID = 0) {
            CoICWarehouse w = IC.CreateWarehouse();
            w.Warehouse = Uniq("WH"); w.Description = "Warehouse " + w.Warehouse; w.WarehouseTypeID = 1;
            // A branchID of 0 means "use the environment's current branch". A test passes its own
            // branch only when the warehouse must sit elsewhere.
            w.BranchID = branchID == 0 ? DG.Environment.Common.BranchID : branchID; w.CostingTypeID = 1; w.Active = true;
            w.Save();
            standardBin = NewBin(w.WarehouseID, 1); defectiveBin = NewBin(w.WarehouseID, 2);
            w = IC.Warehouses[w.WarehouseID];
            w.DefaultStandardBinID = standardBin; w.DefaultDefectiveBinID = defectiveBin;
            w.Save();
            return w;
        }

        static int NewBin(int warehouseID, int stockTypeID) {
            CoICBin b = IC.CreateBin();
            // New bins start with ProtectionFlag 1. The shipped-bin test relies on this starting
            // value when it expects the flag to become 2.
            b.WarehouseID = warehouseID; b.Bin = Uniq("B"); b.StockTypeID = stockTypeID; b.ProtectionFlag = 1; b.Active = true;
            b.Save();
            return b.BinID;
        }

        /// <summary>A receipt (R), issue (I) or cost adjustment (CA) journal of one line, saved and posted.</summary>
        static int PostJournal(string type, int itemID, int warehouseID, int binID, double qty, double cost, int physicalInventoryID = 0, string serial = "", int groupID = 0) {
            // PostJournal is dated today. The date period and the post period are both derived
            // from the current post period, and the date period is fed into MakePostPeriod, so it
            // must be computed first. The number "(Next)" is passed in place of a real journal
            // number.
            CoICJournal j = IC.CreateJournal();
            CoGLPeriod p = IC.GetPostPeriod();
            j.JournalNumber = "(Next)"; j.JournalType = type; j.TransDate = DateTime.Today; j.Description = "Journal " + type;
            j.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(p, j.TransDate);
            j.Period = CoConnection.Instance.GL.MakePostPeriod(p, j.DatePeriod);
            CoICJournalDetail d = j.CreateJournalDetail();
            d.ItemID = itemID; d.Quantity = qty; d.Cost = cost; d.StockTypeID = 1; d.PhysicalInventoryID = physicalInventoryID; d.SerialNumber = serial;
            d.BalanceSheetGroupID = groupID;
            // The inventory and offset GL accounts come from the item's inventory code. An item
            // without a code leaves both unset on the detail.
            CoICInventoryCode code = IC.Items[itemID].InventoryCode;
            if (code != null) { d.InventoryGLID = code.InventoryGLID; d.GLID = code.AdjGLID; }
            int wh = warehouseID;
            // The lookup type is "ICI" for issues and "ICR" otherwise. The warehouse ID goes in by
            // ref and may be changed, so a copy is passed and the caller's value stays intact.
            CoICDetailBin bin = IC.FindItemDefaultBin(type == "I" ? "ICI" : "ICR", itemID, ref wh);
            // The found bin is then pointed at the requested bin and repopulated. Its quantity
            // equals the line quantity, so the bins add up to the detail. Callers pass negative
            // quantities for issues, for example -2.
            bin.BinID = binID; bin.Populate(); bin.Quantity = qty;
            d.Bins.Add(bin);
            j.Details.Add(d);
            // The value returned by Save serves as the journal's ID. The tests load the journal
            // with it and match it against ICLedger.TransactionID.
            return j.Save();
        }

        /// <summary>
        /// Every item starts with cost 10. The pricing test's cost-plus price depends on this
        /// value.
        /// </summary>
        static CoICItem NewItem(string prefix, int umID, int catID, Action<CoICItem> fill = null) {
            CoICItem item = IC.CreateItem();
            item.Item = Uniq(prefix); item.Description = "Item " + item.Item;
            item.UMID = umID; item.CategoryID = catID; item.Cost = 10;
            // fill runs before Save, so child rows added in it (units, prices, materials, bin
            // defaults) are written together with the item.
            fill?.Invoke(item);
            item.Save();
            return item;
        }

        /// <summary>
        /// This test saves an item with one row in each child collection, reloads it by number, and
        /// checks each collection. It then adds a warranty and finally deletes the item together
        /// with its unit rows.
        /// </summary>
        [Fact]
        public void ItemSavesWithUnitsPricesSubstitutesRelatedOEMAndMaterials() {
            int ea = NewUnit("EA"), box = NewUnit("BX"), cat = NewCategory();
            CoICItem part = NewItem("P", ea, cat);
            var level = new CoARPriceLevel { PriceLevel = Uniq("PL"), Description = "Retail", Active = true };
            level.Save();
            CoICItem item = NewItem("I", ea, cat, i => {
                // The box unit gets conversion factor 12 against the item's base unit ea.
                CoICItemUnit u = i.Units.Create(); u.UMID = box; u.ConvFactor = 12; i.Units.Add(u);
                CoICItemPrice p = i.Prices.Create(Basic.IDNull); p.PriceLevelID = level.ID; p.Method = "A"; p.Price = 25; p.Quantity = 1; i.Prices.Add(p);
                CoICItemSubstitute s = i.Substitutes.Create(); s.SubstituteID = part.ItemID; i.Substitutes.Add(s);
                CoICItemRelatedItem r = i.RelatedItems.Create(); r.RelatedItemID = part.ItemID; i.RelatedItems.Add(r);
                // The Vendors check sits inside fill. It confirms a freshly created item carries
                // no vendor rows before save.
                CoICItemOEMNumber o = i.OEMNumbers.Create(); o.Number = "OEM-1"; i.OEMNumbers.Add(o); Assert.Equal(0, i.Vendors.Count);
                CoICItemMaterial m = i.Materials.Create(); m.MaterialID = part.ItemID; m.Quantity = 2; i.Materials.Add(m);
            });

            // The item is looked up again by its number through GetIDForNumber, so the asserts
            // read the stored rows, not the object that was saved.
            CoICItem loaded = IC.Items[CoICItem.GetIDForNumber(item.Item)];
            Assert.Equal(item.Description, loaded.Description);
            // Only one unit is added in fill, yet two are expected back. The stored item therefore
            // carries one more unit row than was added by hand.
            Assert.Equal(2, loaded.Units.Count);
            Assert.Equal(25, (double)loaded.Prices[0].Price);
            Assert.Equal(part.ItemID, loaded.Substitutes[0].SubstituteID);
            Assert.Equal(part.ItemID, loaded.RelatedItems[0].RelatedItemID);
            Assert.Equal("OEM-1", loaded.OEMNumbers[0].Number);
            Assert.Equal(2, loaded.Materials[0].Quantity);

            var code = new CoICWarrantyCode { WarrantyTypeID = 1, WarrantyCode = Uniq("W"), Description = "One year", Active = true };
            code.Save();
            // The warranty is saved on its own after the item. Its description is read from the
            // warranty code through a fresh IC.Items lookup.
            CoICItemWarranty w = loaded.Warranties.Create();
            w.ItemID = loaded.ItemID; w.WarrantyCodeID = code.WarrantyCodeID; w.StartDate = DateTime.Today; w.Active = true;
            w.Save();
            Assert.Equal("One year", IC.Items[loaded.ItemID].Warranties[0].WarrantyDescription);
            IC.Items.Delete(loaded.ItemID);
            Assert.Null(IC.Items[loaded.ItemID]);
            // After deleting the item, the lookup returns null and the item's rows in ICItemUnits
            // are gone.
            Assert.Equal(0, Connection.GetSingleDBValueInt("COUNT(*)", "ICItemUnits", "ItemID = " + loaded.ItemID));
        }

        /// <summary>
        /// This test takes each code type through create, change and delete. Some use IC's Insert,
        /// Update, Retrieve and Delete methods; others use Save, Load and Delete on the object
        /// itself. The single account gl serves for every GL field.
        /// </summary>
        [Fact]
        public void CodesInsertUpdateLoadAndDelete() {
            int gl = NewAccount(1);
            CoICCategory cat = IC.CreateCategory(); cat.Category = Uniq("C"); cat.Active = true;
            int catID = IC.InsertCategory(cat);
            cat.Description = "Renamed"; IC.UpdateCategory(catID, cat);
            Assert.Equal("Renamed", Connection.GetSingleDBValueString("Description", "ICCategories", "CategoryID = " + catID));
            IC.DeleteCategory(catID);
            // After deletion, the category number no longer resolves, and GetIDForNumber returns
            // Basic.IDNull.
            Assert.Equal(Basic.IDNull, CoICCategory.GetIDForNumber(cat.Category));

            CoICInventoryCode inv = IC.CreateInventoryCode(); inv.InventoryCode = Uniq("V"); inv.InventoryGLID = gl; inv.AdjGLID = gl; inv.Active = true;
            int invID = IC.InsertInventoryCode(inv);
            inv.Description = "Stock"; IC.UpdateInventoryCode(invID, inv);
            Assert.Equal("Stock", IC.RetrieveInventoryCode(invID).Description);
            IC.DeleteInventoryCode(invID);

            CoICExpenseCode exp = IC.CreateExpenseCode(); exp.ExpenseCode = Uniq("X"); exp.ExpenseGLID = gl; exp.Active = true;
            int expID = IC.InsertExpenseCode(exp);
            exp.Description = "Supplies"; IC.UpdateExpenseCode(expID, exp);
            IC.DeleteExpenseCode(expID);

            CoICEquipmentCode eq = IC.CreateEquipmentCode(); eq.EquipmentCode = Uniq("Q"); eq.Active = true;
            int eqID = IC.InsertEquipmentCode(eq);
            eq.Description = "Copier"; IC.UpdateEquipmentCode(eqID, eq);
            IC.DeleteEquipmentCode(eqID);

            CoICSalesCode sc = IC.CreateSalesCode(); sc.SalesCode = Uniq("S"); sc.SalesGLID = gl; sc.SalesAdjGLID = gl; sc.CostOfGoodsGLID = gl; sc.CostOfGoodsAppliedGLID = gl; sc.Active = true;
            int scID = sc.Save();
            Assert.Equal(sc.SalesCode, IC.RetrieveSalesCode(scID).SalesCode);

            var svc = new CoICServiceCode { ServiceCode = Uniq("R"), SalesGLID = gl, SalesAdjGLID = gl, CostOfGoodsGLID = gl, CostOfGoodsAppliedGLID = gl, Active = true };
            int svcID = svc.Save();
            Assert.Equal(svc.ServiceCode, IC.RetrieveServiceCode(svcID).ServiceCode);
            svc.Delete(svcID);

            CoICMake make = IC.CreateMake(); make.Make = Uniq("M"); make.Active = true;
            int makeID = make.Save();
            CoICModelCategory mc = IC.CreateModelCategory(); mc.ModelCategory = Uniq("MC"); mc.Active = true;
            int mcID = mc.Save();
            CoICModel model = IC.CreateModel(); model.Model = Uniq("MD"); model.MakeID = makeID; model.ModelCategoryID = mcID; model.Active = true;
            int modelID = model.Save();
            // A fresh object is used for Load, so the MakeID check proves the value came from the
            // database. Load returns true when the row is found.
            CoICModel loadedModel = IC.CreateModel();
            Assert.True(loadedModel.Load(modelID));
            Assert.Equal(makeID, loadedModel.MakeID);
            IC.DeleteModel(modelID);
            IC.DeleteMake(makeID);
            Assert.True(mc.Delete(mcID));

            CoICAdjustmentCode adj = IC.CreateAdjustmentCode(); adj.AdjustmentCode = Uniq("A"); adj.UseOverrideGLID = true; adj.GLID = gl; adj.Active = true;
            int adjID = adj.Save();
            CoICAdjustmentCode loadedAdj = IC.CreateAdjustmentCode();
            Assert.True(loadedAdj.Load(adjID));
            Assert.Equal(gl, loadedAdj.GLID);
            IC.DeleteAdjustmentCode(adjID);
            // Once the adjustment code is deleted, Load on its old ID returns false.
            Assert.False(IC.CreateAdjustmentCode().Load(adjID));

            CoICReturnCode rc = IC.CreateReturnCode(); rc.ReturnCode = Uniq("RT"); rc.StockTypeID = 2; rc.Active = true;
            int rcID = rc.Save();
            CoICReturnCode loadedRc = IC.CreateReturnCode();
            Assert.True(loadedRc.Load(rcID));
            Assert.Equal(2, loadedRc.StockTypeID);
            Assert.True(IC.DeleteReturnCode(rcID));
        }

        /// <summary>
        /// A saved warranty void loads by its ID. An ID one million higher is expected to have no
        /// row, so Load returns false.
        /// </summary>
        [Fact]
        public void AWarrantyVoidLoadsOnlyWhenItsRowIsThere() {
            var v = new CoICTransactionWarrantyVoid { Quantity = 1, VoidingReason = "Returned" };
            int id = v.Save();
            Assert.True(new CoICTransactionWarrantyVoid().Load(id));
            Assert.False(new CoICTransactionWarrantyVoid().Load(id + 1000000));
        }

        /// <summary>
        /// This test checks bin lookup for an item that has a bin default for "ICR" receipts and
        /// none for "ICI" issues in this warehouse. It then posts a receipt into the special bin
        /// and checks on-hand and available quantities at warehouse, bin and item-warehouse level.
        /// </summary>
        [Fact]
        public void WarehouseBinsDefaultsAndOnHand() {
            CoICWarehouse w = NewWarehouse(out int standard, out int defective);
            int special = NewBin(w.WarehouseID, 1);
            CoICItem item = NewItem("WI", NewUnit("EA"), NewCategory(), i => {
                // The bin default applies only to ICR in this warehouse. ICI lookups fall back to
                // the warehouse's default standard bin, and a stock-type 2 lookup returns the
                // default defective bin.
                CoICItemBinDefault d = new CoICItemBinDefault { TranType = "ICR", WarehouseID = w.WarehouseID, BinID = special };
                i.BinDefaults.Add(d);
            });
            int wh = w.WarehouseID;
            Assert.Equal(special, IC.FindItemDefaultBinID("ICR", item.ItemID, ref wh));
            Assert.Equal(standard, IC.FindItemDefaultBinID("ICI", item.ItemID, ref wh));
            Assert.Equal(defective, IC.FindItemDefaultBinID_ByStockType(2, "ICI", item.ItemID, ref wh));

            // The receipt is 5 units at cost 4 into the special bin. All 5 show on hand and
            // available in the warehouse and in that bin, while the standard bin stays at 0.
            PostJournal("R", item.ItemID, w.WarehouseID, special, 5, 4);
            double onHand = 0, available = 0;
            IC.GetOnHandAndAvailableQuantitybyWarehouse(item.ItemID, w.WarehouseID, ref onHand, ref available);
            Assert.Equal(5, onHand);
            Assert.Equal(5, available);
            Assert.Equal(5, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w.WarehouseID));
            Assert.Equal(5, IC.GetOnHandQuantitybyBin(item.ItemID, w.WarehouseID, special));
            Assert.Equal(0, IC.GetOnHandQuantitybyBin(item.ItemID, w.WarehouseID, standard));
            CoICItem loaded = IC.Items[item.ItemID];
            Assert.Equal(5, loaded.Warehouses[0].StandardQty);
            // StockMin is changed on the item's warehouse row and saved through the item. It reads
            // back as 2 from a fresh lookup.
            loaded.Warehouses[0].StockMin = 2;
            loaded.Save();
            Assert.Equal(2, IC.Items[item.ItemID].Warehouses[0].StockMin);
        }

        [Fact]
        public void ReusingAWarehouseObjectForANewWarehouseKeepsTheShippedBinsProtected() {
            // Making a bin the default sales-order shipped bin and saving the warehouse raises
            // that bin's ProtectionFlag from 1 to 2.
            CoICWarehouse w = NewWarehouse(out _, out _);
            int shipped = NewBin(w.WarehouseID, 1);
            w.DefaultSOShippedBinID = shipped;
            w.Save();
            Assert.Equal(2, Connection.GetSingleDBValueInt("ProtectionFlag", "ICBins", "BinID = " + shipped));

            w = IC.Warehouses[w.WarehouseID];
            // After Load(null, false), the object gets a new number and its required fields are
            // set again before saving. The shipped bin's flag must still read 2 afterwards.
            w.Load(null, false);
            w.Warehouse = Uniq("WH"); w.WarehouseTypeID = 1; w.BranchID = DG.Environment.Common.BranchID; w.CostingTypeID = 1;
            w.Save();
            Assert.Equal(2, Connection.GetSingleDBValueInt("ProtectionFlag", "ICBins", "BinID = " + shipped));
        }

        [Fact]
        public void ANewWarehouseWhoseSaveFailedIsInsertedByTheNextSave() {
            // The new branch loses its balance sheet group rows, and multiple balance sheets are
            // turned on. A warehouse in that branch therefore cannot save. The GL object is
            // rebuilt after the flag changes.
            int branch = NewBranch();
            Connection.Execute("DELETE FROM GLBalanceSheetGroupDetails WHERE BranchID = " + branch);
            DG.DB.Utils.Core.SetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 1);
            CoConnection.Instance.GL = new CoGL();
            try {
                CoICWarehouse w = IC.CreateWarehouse();
                w.Warehouse = Uniq("WH"); w.WarehouseTypeID = 1; w.BranchID = branch; w.CostingTypeID = 1; w.Active = true;
                // The first save must fail. After moving the warehouse to the environment's
                // branch, the second save must leave exactly one row with this warehouse name.
                Assert.ThrowsAny<Exception>(() => w.Save());
                w.BranchID = DG.Environment.Common.BranchID;
                w.Save();
                Assert.Equal(1, Connection.GetSingleDBValueInt("COUNT(*)", "ICWarehouses", "Warehouse = '" + w.Warehouse + "'"));
            } finally {
                DG.DB.Utils.Core.SetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 0);
                CoConnection.Instance.GL = new CoGL();
            }
        }

        [Fact]
        public void ReceiptSplitOverBinsInTenthsPosts() {
            CoICItem item = NewStockItem("FB");
            CoICWarehouse w = NewWarehouse(out int standard, out _);
            int second = NewBin(w.WarehouseID, 1);
            CoICJournal j = IC.CreateJournal();
            Periods(out DateTime date, out int datePeriod, out int period);
            j.JournalNumber = "(Next)"; j.JournalType = "R"; j.TransDate = date; j.DatePeriod = datePeriod; j.Period = period; j.Description = "Split receipt";
            CoICJournalDetail d = j.CreateJournalDetail();
            d.ItemID = item.ItemID; d.Quantity = 0.3; d.Cost = 10; d.StockTypeID = 1;
            d.InventoryGLID = item.InventoryCode.InventoryGLID; d.GLID = item.InventoryCode.AdjGLID;
            foreach (var (binID, qty) in new[] { (standard, 0.1), (second, 0.2) }) {
                // wh is reset on every pass because FindItemDefaultBin may rewrite it through ref.
                int wh = w.WarehouseID;
                CoICDetailBin bin = IC.FindItemDefaultBin("ICR", item.ItemID, ref wh);
                bin.BinID = binID; bin.Populate(); bin.Quantity = qty;
                d.Bins.Add(bin);
            }
            j.Details.Add(d);
            Assert.True(j.Save() > 0);
            Assert.Equal(0.3, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w.WarehouseID), 6);
            Assert.Equal(0.2, IC.GetOnHandQuantitybyBin(item.ItemID, w.WarehouseID, second), 6);
        }

        /// <summary>
        /// Periods derives today's date period and post period the same way PostJournal does, for
        /// the callers that build their own documents.
        /// </summary>
        static void Periods(out DateTime date, out int datePeriod, out int period) {
            CoGLPeriod p = IC.GetPostPeriod();
            date = DateTime.Today;
            datePeriod = CoConnection.Instance.GL.MakeDatePeriod(p, date);
            period = CoConnection.Instance.GL.MakePostPeriod(p, datePeriod);
        }

        /// <summary>
        /// NewStockItem gives the item its own inventory code, with separate new inventory and
        /// adjustment accounts. This lets each test read both balances without seeing other tests'
        /// postings.
        /// </summary>
        static CoICItem NewStockItem(string prefix) {
            CoICInventoryCode inv = IC.CreateInventoryCode(); inv.InventoryCode = Uniq("V"); inv.InventoryGLID = NewAccount(1); inv.AdjGLID = NewAccount(1); inv.Active = true;
            int invID = IC.InsertInventoryCode(inv);
            return NewItem(prefix, NewUnit("EA"), NewCategory(), i => i.InventoryCodeID = invID);
        }

        /// <summary>
        /// SaveTransfer fills in the number "(Next)", today's periods and TransferTypeID 1, then
        /// returns the ID from Save. Voiding the transfer needs that ID.
        /// </summary>
        static int SaveTransfer(CoICTransfer t) {
            Periods(out DateTime date, out int datePeriod, out int period);
            t.TransferNumber = "(Next)"; t.TransDate = date; t.DatePeriod = datePeriod; t.Period = period; t.TransferTypeID = 1;
            return t.Save();
        }

        /// <summary>
        /// A receipt of 10 at 3 (30) and an issue of 2 (6) leave 8 on hand. The stock account ends
        /// at 30 - 6 = 24 and the adjustment account at -24.
        /// </summary>
        [Fact]
        public void JournalsTransfersTransferOrdersAndRequests() {
            CoICItem item = NewStockItem("T");
            int branch2 = NewBranch();
            CoICWarehouse w1 = NewWarehouse(out int bin1, out _), w2 = NewWarehouse(out int bin2, out _, branch2);
            int receipt = PostJournal("R", item.ItemID, w1.WarehouseID, bin1, 10, 3);
            PostJournal("I", item.ItemID, w1.WarehouseID, bin1, -2, 0);
            Assert.Equal(8, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w1.WarehouseID));
            int stockGL = item.InventoryCode.InventoryGLID;
            Assert.Equal((24.0, -24.0), (Balance(stockGL), Balance(item.InventoryCode.AdjGLID)));
            // AtBranch2 sums the stock account's journal amounts posted under branch2, so it shows
            // value that moved to the second branch.
            double AtBranch2() => Connection.GetSingleDBValueNZDouble("SUM(Amount)", "GLJournalDetails", "GLID = " + stockGL + " AND BranchID = " + branch2);
            CoICJournal loadedJournal = IC.CreateJournal();
            loadedJournal.Load(receipt);
            Assert.Equal("R", loadedJournal.JournalType);
            Assert.Equal(10, loadedJournal.Details[0].Quantity);
            Assert.Equal(bin1, loadedJournal.Details[0].Bins[0].BinID);

            CoICTransfer t = IC.CreateTransfer();
            t.BranchID = w1.BranchID; t.Description = "Move";
            CoICTransferDetail d = t.CreateTransferDetail();
            d.ItemID = item.ItemID; d.Quantity = 3; d.WarehouseID = w2.WarehouseID; d.BinID = bin2; d.StockTypeID = 1; d.SourceStockTypeID = 1;
            d.BranchID = w2.BranchID; d.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
            // The destination branch's balance sheet group is looked up for "ICTransfer".
            // GetBalanceSheetGroupIDOrThrow throws if that branch and division have none.
            d.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(d.BranchID, d.DivisionID, "ICTransfer");
            int wh = w1.WarehouseID;
            // The source bin is the item's default "ICTS" bin in w1, and the bin's quantity is set
            // to match the detail's 3.
            CoICDetailBin src = IC.FindItemDefaultBin("ICTS", item.ItemID, ref wh);
            src.Quantity = 3; d.Bins.Add(src);
            t.Details.Add(d);
            int moveID = SaveTransfer(t);
            Assert.Equal(5, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w1.WarehouseID));
            Assert.Equal(3, IC.GetOnHandQuantitybyBin(item.ItemID, w2.WarehouseID, bin2));
            // Moving 3 units at 3 puts 9 of stock value under branch2. The account total stays 24,
            // because a transfer only moves value between branches.
            Assert.Equal((9.0, 24.0), (AtBranch2(), Balance(stockGL)));
            // Voiding the transfer returns w1 to 8 and clears branch2's sum to 0. It also sets a
            // nonzero VoidID on the transfer row.
            IC.CreateTransfer().Void(moveID);
            Assert.Equal(8, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w1.WarehouseID));
            Assert.Equal(0, AtBranch2());
            Assert.NotEqual(0, Connection.GetSingleDBValueInt("VoidID", "ICTransfers", "TransferID = " + moveID));
            // Saving the same transfer object again posts the move once more. w2 therefore holds 3
            // before the request is filled, which is why it ends at 3 + 4 = 7.
            SaveTransfer(t);

            // a request from another program, filled through a transfer order and a transfer
            Connection.Execute("INSERT INTO ICRequests (BranchID, Description) VALUES (" + w2.BranchID + ", 'Need stock')");
            // The highest RequestID is taken as the request just inserted.
            int reqID = Connection.GetSingleDBValueInt("MAX(RequestID)", "ICRequests", "1 = 1");
            Connection.Execute("INSERT INTO ICRequestDetails (RequestID, DetailID, ItemID, Quantity, UM, WarehouseID, BinID) VALUES (" +
                reqID + ", 1, " + item.ItemID + ", 4, 'EA', " + w2.WarehouseID + ", " + bin2 + ")");
            CoICTransferOrder to = IC.CreateTransferOrder();
            // The transfer order takes its lines from the request. The transfer built from the
            // order carries the requested 4.
            to.LoadFromRequest(reqID);
            to.TONumber = "(Next)"; to.TransDate = DateTime.Today; to.SourceWarehouseID = w1.WarehouseID; to.DestWarehouseID = w2.WarehouseID;
            int toID = to.Save();
            CoICTransfer fill = IC.CreateTransfer();
            fill.CreateFromTransferOrder(toID);
            Assert.Equal(4, fill.Details[0].Quantity);
            SaveTransfer(fill);
            Assert.Equal(7, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w2.WarehouseID));
            // Filling the order records 4 as transferred on both the order line and the request
            // line.
            Assert.Equal(4, Connection.GetSingleDBValueDouble("Transfered", "ICTransferOrderDetails", "TOID = " + toID));
            Assert.Equal(4, Connection.GetSingleDBValueDouble("Transfered", "ICRequestDetails", "RequestID = " + reqID));
            IC.VoidRequest(reqID);
            // Voiding the fully transferred request leaves 0 in its Canceled column.
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Canceled", "ICRequestDetails", "RequestID = " + reqID));
            // Transfers only move stock between warehouses, so the item's total on hand is still
            // 10 received minus 2 issued.
            Assert.Equal(8, IC.Items[item.ItemID].OnHandQty);
        }

        [Fact]
        public void TransferOfTenthsSplitOverTwoBinsIsSaved() {
            CoICItem item = NewStockItem("TT");
            CoICWarehouse w1 = NewWarehouse(out int bin1, out _), w2 = NewWarehouse(out int bin2, out _);
            int bin1b = NewBin(w1.WarehouseID, 1);
            PostJournal("R", item.ItemID, w1.WarehouseID, bin1, 1, 3);
            PostJournal("R", item.ItemID, w1.WarehouseID, bin1b, 1, 3);

            CoICTransfer t = IC.CreateTransfer();
            t.BranchID = w1.BranchID; t.Description = "Tenths";
            CoICTransferDetail d = t.CreateTransferDetail();
            d.ItemID = item.ItemID; d.Quantity = 0.3; d.WarehouseID = w2.WarehouseID; d.BinID = bin2; d.StockTypeID = 1; d.SourceStockTypeID = 1;
            d.BranchID = w2.BranchID; d.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
            d.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(d.BranchID, d.DivisionID, "ICTransfer");
            foreach (var (binID, qty) in new[] { (bin1, 0.1), (bin1b, 0.2) }) {
                int wh = w1.WarehouseID;
                CoICDetailBin src = IC.FindItemDefaultBin("ICTS", item.ItemID, ref wh);
                src.BinID = binID; src.Populate(); src.Quantity = qty; d.Bins.Add(src);
            }
            t.Details.Add(d);
            SaveTransfer(t);
            Assert.Equal(0.3, IC.GetOnHandQuantitybyBin(item.ItemID, w2.WarehouseID, bin2), 6);
            Assert.Equal(1.7, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w1.WarehouseID), 6);
        }

        [Fact]
        public void AnAmountIsSpreadOverBinsByEachBinsShareOfTheQuantity() {
            // With bin quantities 1 and 2 out of a total of 3, 1000 splits as 1000 × 1/3 = 333.33
            // and 1000 × 2/3 = 666.67 after rounding to cents. The two parts sum back to 1000.
            var bins = new CoICDetailBins();
            bins.Add(new CoICDetailBin { Quantity = 1 }); bins.Add(new CoICDetailBin { Quantity = 2 });
            bins.DistributeAmountToBins(1000, 3);
            Assert.Equal((333.33, 666.67), ((double)bins[0].DistAmount, (double)bins[1].DistAmount));
        }

        [Fact]
        public void StockOfAnotherBalanceSheetGroupIsSettledThroughTheIntercompanyAccounts() {
            CoICItem item = NewStockItem("IG");
            // Both new balance sheet groups share one due-from and one due-to account. Only the
            // second group is given a detail row for the new branch.
            int branch = NewBranch(), dueFrom = NewAccount(4), dueTo = NewAccount(9);
            int[] groups = new int[2];
            for (int i = 0; i < 2; i++) {
                CoGLBalanceSheetGroup g = CoConnection.Instance.GL.BalanceSheetGroups.Create();
                g.BalanceSheetGroupNumber = Uniq("G"); g.BalanceSheetGroupName = "Company " + i; g.GLReceivableAccountID = dueFrom; g.GLPayableAccountID = dueTo;
                if (i == 1) g.Details.Add(new CoGLBalanceSheetGroupDetail { BranchID = branch, DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID });
                groups[i] = g.Save();
            }
            // a new branch joins the main group: this one belongs to the second company only
            Connection.Execute("DELETE FROM GLBalanceSheetGroupDetails WHERE BranchID = " + branch + " AND BalanceSheetGroupID <> " + groups[1]);
            DG.DB.Utils.Core.SetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 1);
            CoConnection.Instance.GL = new CoGL();
            try {
                // the line's company buys the stock that the bin's company keeps: each group's lines balance
                CoICWarehouse w = NewWarehouse(out int bin, out _, branch);
                // The receipt line is tagged with the first group, while its warehouse sits in the
                // new branch. 2 units at 5 give 10 on the inventory account and -10 on the
                // adjustment account.
                PostJournal("R", item.ItemID, w.WarehouseID, bin, 2, 5, groupID: groups[0]);
                Assert.Equal((10.0, -10.0, 10.0, -10.0), (Balance(item.InventoryCode.InventoryGLID), Balance(item.InventoryCode.AdjGLID), Balance(dueFrom), Balance(dueTo)));
                // The settlement puts 10 on the due-from account and -10 on the due-to account.
                // The due-to line of -10 carries the second group, the one that owns the branch.
                Assert.Equal(-10, Connection.GetSingleDBValueDouble("Amount", "GLJournalDetails", "GLID = " + dueTo + " AND BalanceSheetGroupID = " + groups[1]));
            } finally {
                DG.DB.Utils.Core.SetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 0);
                CoConnection.Instance.GL = new CoGL();
            }
        }

        [Fact]
        public void PhysicalInventoryCountIsRecordedAndPostedByItsAdjustment() {
            CoICItem item = NewStockItem("PI");
            CoICWarehouse w = NewWarehouse(out int bin, out _);
            // The stock starts at 6 units at cost 2, so 12 on the inventory account.
            PostJournal("R", item.ItemID, w.WarehouseID, bin, 6, 2);
            string sheet = Uniq("PI");
            Connection.Execute("INSERT INTO ICPhysicalInventory (PhysicalInventoryNo, DetailID) VALUES ('" + sheet + "', 1)");
            int piID = Connection.GetSingleDBValueInt("PhysicalInventoryID", "ICPhysicalInventory", "PhysicalInventoryNo = '" + sheet + "'");

            CoICPhysInv count = IC.CreatePhysInv();
            count.PhysicalInventoryNo = sheet; count.DetailID = 1; count.QuantityCounted = 4.5; count.InventoriedBy = "Counter";
            // UpdatePhysInv is called with ID 0 and the sheet number and DetailID. The count of
            // 4.5 is expected to reach the hand-inserted row, which stays unposted ("N").
            IC.UpdatePhysInv(0, count);
            Assert.Equal(4.5, Connection.GetSingleDBValueDouble("QuantityCounted", "ICPhysicalInventory", "PhysicalInventoryID = " + piID));
            Assert.Equal("N", Connection.GetSingleDBValueString("Posted", "ICPhysicalInventory", "PhysicalInventoryID = " + piID));

            // An issue of 1.5 that names the count row marks that row posted ("Y"). It brings on
            // hand to 6 - 1.5 = 4.5 and the accounts to 12 - 3 = 9 and -9.
            PostJournal("I", item.ItemID, w.WarehouseID, bin, -1.5, 0, piID);
            Assert.Equal("Y", Connection.GetSingleDBValueString("Posted", "ICPhysicalInventory", "PhysicalInventoryID = " + piID));
            Assert.Equal(4.5, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w.WarehouseID));
            Assert.Equal((9.0, -9.0), (Balance(item.InventoryCode.InventoryGLID), Balance(item.InventoryCode.AdjGLID)));
        }

        [Fact]
        public void SerialNumbersAreStockedFoundAndRenumbered() {
            CoICItem item = NewStockItem("SN");
            // The item is made serialized before anything is received, so the receipt stores the
            // serial with its bin and quantity.
            item.Serialized = true; item.Save();
            CoICWarehouse w = NewWarehouse(out int bin, out _);
            string serial = Uniq("S");
            PostJournal("R", item.ItemID, w.WarehouseID, bin, 1, 50, 0, serial);

            CoICInventorySerialized found = IC.RetrieveInventorySerialized(item.ItemID, serial);
            Assert.Equal(bin, found.BinID);
            Assert.Equal(1, found.Quantity);

            CoICSerialNumber sn = IC.CreateSerialNumber();
            sn.Load(Basic.IDNull, item.ItemID, serial);
            Assert.Equal("S", sn.Status);
            string error = "";
            int severity = 0;
            // A serial the item already has fails validation. error is cleared before the second
            // call so a failing message shows only that call's result.
            Assert.False(sn.ValidateNewSerialNumber(serial, ref error, ref severity));
            error = "";
            Assert.True(sn.ValidateNewSerialNumber(serial + "B", ref error, ref severity), error);
            sn.SerialNumber = serial + "B";
            // Saving under the new serial renumbers the stocked row. The old serial no longer
            // resolves, and the new one points to the same bin.
            sn.Save();
            Assert.Null(IC.RetrieveInventorySerialized(item.ItemID, serial));
            Assert.Equal(bin, IC.RetrieveInventorySerialized(item.ItemID, serial + "B").BinID);

            // After the serial is issued, the default lookup returns null. With false as the third
            // argument, the row is still found.
            PostJournal("I", item.ItemID, w.WarehouseID, bin, -1, 0, 0, serial + "B");
            Assert.Null(IC.RetrieveInventorySerialized(item.ItemID, serial + "B"));
            Assert.NotNull(IC.RetrieveInventorySerialized(item.ItemID, serial + "B", false));
        }

        /// <summary>
        /// BinOf builds a detail bin the same way PostJournal does, using the "ICTD" lookup. It
        /// then points the bin at binID and sets its quantity. The manufacturing and rejection
        /// tests use it.
        /// </summary>
        static CoICDetailBin BinOf(int itemID, int warehouseID, int binID, double qty) {
            int wh = warehouseID;
            CoICDetailBin b = IC.FindItemDefaultBin("ICTD", itemID, ref wh);
            b.BinID = binID; b.Populate(); b.Quantity = qty;
            return b;
        }

        [Fact]
        public void ManufacturingJobsWorkOrdersAndMaterialLoops() {
            CoICItem part = NewStockItem("MP");
            CoICItem kit = NewItem("MK", part.UMID, part.CategoryID, i => {
                i.InventoryCodeID = part.InventoryCodeID;
                CoICItemMaterial m = i.Materials.Create(); m.MaterialID = part.ItemID; m.Quantity = 2; i.Materials.Add(m);
            });
            // RecurseMaterials returns nonzero for kit to part because part is in kit's material
            // list. It returns 0 the other way round.
            Assert.NotEqual(0, IC.RecurseMaterials(kit.ItemID, part.ItemID));
            Assert.Equal(0, IC.RecurseMaterials(part.ItemID, kit.ItemID));

            CoICJob job = IC.CreateJob(); job.JobNumber = Uniq("J"); job.Description = "Build"; job.Active = true;
            int jobID = IC.InsertJob(job);
            job.Description = "Build kits"; IC.UpdateJob(jobID, job);
            Assert.Equal("Build kits", IC.Jobs[jobID].Description);

            // The work order is inserted by hand with an ID built from the counter, then read back
            // through IC.WorkOrders.
            int woID = 900000 + _seq;
            Connection.Execute("INSERT INTO ICWorkOrders (WorkOrderID, WorkOrderNumber, ItemID, Quantity) VALUES (" + woID + ", 'WO" + woID + "', " + kit.ItemID + ", 3)");
            Assert.Equal(3, IC.WorkOrders[woID].Quantity);

            CoICWarehouse w = NewWarehouse(out int bin, out _);
            // Ten parts are received at 3, so 30 is on the part's inventory account.
            PostJournal("R", part.ItemID, w.WarehouseID, bin, 10, 3);
            CoICMfg mfg = IC.Mfgs.Create(CoICMfg.eMfgType.mfgAS);
            mfg.ItemID = kit.ItemID; mfg.Quantity = 1; mfg.StockTypeID = 1; mfg.JobID = jobID; mfg.WorkOrderID = woID;
            mfg.InventoryGLID = NewAccount(1); mfg.AdjGLID = mfg.InventoryGLID;
            CoICMfgMaterial mat = mfg.Materials.Create();
            mat.ItemID = part.ItemID; mat.Quantity = 2; mat.StockTypeID = 1; mat.GLID = part.InventoryCode.InventoryGLID;
            mat.Bins.Add(BinOf(part.ItemID, w.WarehouseID, bin, 2));
            mfg.Bins.Add(BinOf(kit.ItemID, w.WarehouseID, bin, 1));
            Periods(out DateTime date, out int datePeriod, out int period);
            string error = "";
            // The sub-assembly validation must pass before Save. On failure, its error text
            // becomes the assert message.
            Assert.True(mfg.UpdateAndValidateAllIncludingSubAssemblies(period, datePeriod, date, mfg.InventoryGLID, 0, mfg.InventoryGLID, 0,
                w.BranchID, CoConnection.Instance.GL.Divisions.MainDivisionID, ref error), error);
            int mfgID = mfg.Save();

            // Building one kit uses 2 parts at 3. Parts drop to 8, the kit's average cost and
            // material are 2 × 3 = 6, the work order shows 1 finished, and the part account falls
            // from 30 to 24.
            Assert.Equal(8, IC.GetOnHandQuantitybyWarehouse(part.ItemID, w.WarehouseID));
            Assert.Equal(1, IC.GetOnHandQuantitybyWarehouse(kit.ItemID, w.WarehouseID));
            Assert.Equal(6, (double)IC.Items[kit.ItemID].AvgCost);
            Assert.Equal(6, (double)IC.Mfgs[mfgID].Material);
            Assert.Equal(1, IC.WorkOrders[woID].Finished);
            Assert.Equal((6.0, 24.0), (Balance(mfg.InventoryGLID), Balance(mat.GLID)));
        }

        [Fact]
        public void ManufacturingOverheadIsReadBackWithTheJob() {
            CoICItem part = NewStockItem("OP");
            CoICItem kit = NewItem("OK", part.UMID, part.CategoryID, i => i.InventoryCodeID = part.InventoryCodeID);
            CoICWarehouse w = NewWarehouse(out int bin, out _);
            PostJournal("R", part.ItemID, w.WarehouseID, bin, 4, 3);
            CoICMfg mfg = IC.Mfgs.Create(CoICMfg.eMfgType.mfgAS);
            // StdOverhead is 1.25 per unit, and two kits are built from 2 parts at 3.
            mfg.ItemID = kit.ItemID; mfg.Quantity = 2; mfg.StockTypeID = 1; mfg.StdOverhead = 1.25;
            mfg.InventoryGLID = NewAccount(1); mfg.AdjGLID = mfg.InventoryGLID;
            CoICMfgMaterial mat = mfg.Materials.Create();
            mat.ItemID = part.ItemID; mat.Quantity = 2; mat.StockTypeID = 1; mat.GLID = part.InventoryCode.InventoryGLID;
            mat.Bins.Add(BinOf(part.ItemID, w.WarehouseID, bin, 2));
            mfg.Bins.Add(BinOf(kit.ItemID, w.WarehouseID, bin, 2));
            Periods(out DateTime date, out int datePeriod, out int period);
            string error = "";
            Assert.True(mfg.UpdateAndValidateAllIncludingSubAssemblies(period, datePeriod, date, mfg.InventoryGLID, 0, NewAccount(1), 0,
                w.BranchID, CoConnection.Instance.GL.Divisions.MainDivisionID, ref error), error);
            int mfgID = mfg.Save();

            CoICMfg loaded = IC.Mfgs[mfgID];
            // Overhead reads back as 1.25 × 2 = 2.5. The amount is material 6 plus overhead 2.5,
            // which is 8.5.
            Assert.Equal(2.5, (double)loaded.Overhead);
            Assert.Equal(8.5, (double)loaded.Amount);
        }

        [Fact]
        public void PicketsOpenAndVoidOnTransferOrders() {
            CoICItem item = NewStockItem("PK");
            CoICWarehouse w1 = NewWarehouse(out int bin1, out _), w2 = NewWarehouse(out int bin2, out _);
            CoICTransferOrder to = IC.CreateTransferOrder();
            to.TONumber = "(Next)"; to.TransDate = DateTime.Today; to.BranchID = w1.BranchID; to.SourceWarehouseID = w1.WarehouseID; to.DestWarehouseID = w2.WarehouseID;
            CoICTransferOrderDetail d = new CoICTransferOrderDetail { ItemID = item.ItemID, Quantity = 5, WarehouseID = w2.WarehouseID, BinID = bin2 };
            to.Details.Add(d);
            int toID = to.Save();

            string picket = "(Next)", batch = "(Next)";
            var toIDs = new CoLongs(); toIDs.Add(toID);
            // Both the picket number and the batch start as "(Next)". The batch comes back through
            // ref with an assigned value, and the order line shows all 5 units picketed.
            int picketID = IC.PostPicket(picket, toIDs, w1.WarehouseID, ref batch, DateTime.Today);
            Assert.Equal(toID, Connection.GetSingleDBValueInt("TOID", "ICPickets", "PicketID = " + picketID));
            Assert.Equal(5, Connection.GetSingleDBValueDouble("Picketed", "ICTransferOrderDetails", "TOID = " + toID));
            Assert.NotEqual("(Next)", batch);

            // Voiding the picket sets its status to "C" and returns the order line's picketed
            // quantity to 0.
            IC.VoidPicket(picketID);
            Assert.Equal("C", Connection.GetSingleDBValueString("Status", "ICPickets", "PicketID = " + picketID));
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Picketed", "ICTransferOrderDetails", "TOID = " + toID));
        }

        [Fact]
        public void ItemYieldAndLastServiceOfAnItem() {
            CoICItem toner = NewItem("TN", NewUnit("EA"), NewCategory(), i => i.Yield = 5000);
            CoICItem copier = NewItem("CP", toner.UMID, toner.CategoryID, i => {
                // The copier's related-item row gives the toner an override yield of 7000.
                CoICItemRelatedItem r = i.RelatedItems.Create(); r.RelatedItemID = toner.ItemID; r.OverrideYield = 7000; i.RelatedItems.Add(r);
            });
            int customer = SCTests.NewCustomer(Uniq("CU"));
            int equipment = SCTests.NewEquipment(Uniq("EQ"), customer, copier.ItemID);
            // With equipment built on the copier, the override 7000 applies. With Basic.IDNull as
            // the equipment, the toner's own 5000 applies.
            Assert.Equal(7000, new ItemYieldService(toner.ItemID, equipment).Yield);
            Assert.Equal(5000, new ItemYieldService(toner.ItemID, Basic.IDNull).Yield);

            var history = new ItemSalesTransactionService(customer, toner.ItemID, equipment);
            // Before any history exists, GetLastTransaction returns DateTime.MinValue as its date.
            Assert.Equal(DateTime.MinValue, history.GetLastTransaction().Date);
            int reportID = 800000 + _seq;
            // A service report dated three days ago is inserted by hand, with 2 toners at 40. The
            // last transaction then shows that date, one service, no sales, quantity 2 and average
            // price 40.
            Connection.Execute("INSERT INTO SCReports (ReportID, ReportNumber, EquipmentID, CustomerID, Date) VALUES (" + reportID + ", 'R" + reportID + "', " + equipment + ", " + customer + ", '" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "')");
            Connection.Execute("INSERT INTO SCReportMaterials (ReportID, DetailID, ItemID, Quantity, Price) VALUES (" + reportID + ", 1, " + toner.ItemID + ", 2, 40)");
            ItemSalesTransactionService.TransactionInfo last = history.GetLastTransaction();
            Assert.Equal(DateTime.Today.AddDays(-3), last.Date);
            Assert.Equal(1, last.ServiceCount);
            Assert.Equal(0, last.SalesCount);
            Assert.Equal(2, last.AdjustedQuantity);
            Assert.Equal(40, (double)last.AveragePrice);
        }

        [Fact]
        public void ItemPricesFollowQuantityBreaksMarkupAndBaseLevelDiscount() {
            var retail = new CoARPriceLevel { PriceLevel = Uniq("PR"), Description = "Retail", Active = true };
            retail.Save();
            var dealer = new CoARPriceLevel { PriceLevel = Uniq("PD"), Description = "Dealer", BasePriceLevelID = retail.ID, Active = true };
            dealer.Save();
            var cost = new CoARPriceLevel { PriceLevel = Uniq("PC"), Description = "Cost plus", Active = true };
            cost.Save();
            CoICItem item = NewItem("PX", NewUnit("EA"), NewCategory(), i => {
                void Add(int level, double qty, string method, double price) {
                    CoICItemPrice p = i.Prices.Create(Basic.IDNull); p.PriceLevelID = level; p.Quantity = qty; p.Method = method; p.Price = price; i.Prices.Add(p);
                }
                // Retail has 25 from quantity 1 and 20 from quantity 10. Dealer is based on retail
                // with method "D" and 10. Cost plus uses method "M" with 50.
                Add(retail.ID, 1, "A", 25); Add(retail.ID, 10, "A", 20); Add(dealer.ID, 1, "D", 10); Add(cost.ID, 1, "M", 50);
            });
            double Price(int level, double qty) {
                var pm = new CoICPriceManager();
                pm.SetInfo(item.ItemID, "", level, 1, qty, -1, DateTime.Today);
                return (double)pm.ComputePrice();
            }
            // Quantity 3 stays below the break at 10 and gets 25. Quantity 12 reaches the break
            // and gets 20.
            Assert.Equal(25, Price(retail.ID, 3));
            Assert.Equal(20, Price(retail.ID, 12));
            // The dealer price 22.5 equals retail's 25 less 10 percent. The cost-plus price 15
            // equals the item cost 10 plus 50 percent.
            Assert.Equal(22.5, Price(dealer.ID, 3));
            Assert.Equal(15, Price(cost.ID, 1));
            Assert.Equal(4, IC.Items[item.ItemID].Prices.Count);
        }

        [Fact]
        public void RejectedSavesWriteNothing() {
            CoICItem item = NewStockItem("RJ");
            CoICWarehouse w1 = NewWarehouse(out int bin1, out _), w2 = NewWarehouse(out int bin2, out _);
            PostJournal("R", item.ItemID, w1.WarehouseID, bin1, 4, 1);
            // The journal count is taken after the valid receipt, so it is the baseline for the
            // rejected save.
            int journals = Connection.GetSingleDBValueInt("COUNT(*)", "ICJournal", "1 = 1");

            CoICJournal j = IC.CreateJournal();
            j.JournalNumber = "(Next)"; j.JournalType = "R"; j.TransDate = DateTime.Today;
            CoICJournalDetail d = j.CreateJournalDetail();
            d.ItemID = item.ItemID; d.Quantity = 3; d.StockTypeID = 1;
            // The detail asks for 3 while its single bin holds 2, and no periods or GL accounts
            // are set. The save must throw and add no journal.
            d.Bins.Add(BinOf(item.ItemID, w1.WarehouseID, bin1, 2));
            j.Details.Add(d);
            Assert.Throws<DG.Exceptions.InformationalException>(() => j.Save());
            Assert.Equal(journals, Connection.GetSingleDBValueInt("COUNT(*)", "ICJournal", "1 = 1"));

            CoICTransfer t = IC.CreateTransfer();
            CoICTransferDetail td = t.CreateTransferDetail();
            // The transfer's destination bin is bin1, which belongs to w1, while its warehouse is
            // w2, and its branch and group are left unset. The save must throw.
            td.ItemID = item.ItemID; td.Quantity = 1; td.WarehouseID = w2.WarehouseID; td.BinID = bin1;
            td.Bins.Add(BinOf(item.ItemID, w1.WarehouseID, bin1, 1));
            t.Details.Add(td);
            Assert.Throws<DG.Exceptions.InformationalException>(() => SaveTransfer(t));

            CoICMfg mfg = IC.Mfgs.Create(CoICMfg.eMfgType.mfgAS);
            mfg.ItemID = item.ItemID; mfg.Quantity = 2; mfg.StockTypeID = 1;
            // The build has no materials, and its bin holds 1 against a quantity of 2. After all
            // three rejections, the item still has the 4 units received.
            mfg.Bins.Add(BinOf(item.ItemID, w2.WarehouseID, bin2, 1));
            Assert.Throws<DG.Exceptions.InformationalException>(() => mfg.Save());
            Assert.Equal(4, IC.Items[item.ItemID].OnHandQty);

            // An unknown MfgType value throws ApplicationException as soon as it is set.
            Assert.Throws<ApplicationException>(() => item.MfgType = "XX");
            CoICItem serial = IC.CreateItem();
            serial.Item = Uniq("RS"); serial.Serialized = true;
            // A serialized item with a vendor conversion factor of 2 is rejected on save, and its
            // number stays unregistered.
            CoICItemVendor v = serial.Vendors.Create(); v.ConvFactor = 2; serial.Vendors.Add(v);
            Assert.Throws<DG.Exceptions.InformationalException>(() => serial.Save());
            Assert.Equal(Basic.IDNull, CoICItem.GetIDForNumber(serial.Item));
        }

        [Fact]
        public void DefaultBinFallsBackToTheOnlyBinOrTheStockingCodeBin() {
            CoICItem item = NewStockItem("DB");
            // The warehouse is built without bins or bin defaults, unlike the NewWarehouse helper.
            CoICWarehouse w = IC.CreateWarehouse();
            w.Warehouse = Uniq("WH"); w.WarehouseTypeID = 1; w.BranchID = DG.Environment.Common.BranchID; w.CostingTypeID = 1; w.Active = true;
            w.Save();
            int wh = w.WarehouseID;
            // With no bins, the lookup throws. With exactly one bin, that bin is returned. Once a
            // second bin exists, the lookup returns 0.
            Assert.Throws<DG.Exceptions.InformationalException>(() => IC.FindItemDefaultBinID("ICR", item.ItemID, ref wh));
            int only = NewBin(wh, 1);
            Assert.Equal(only, IC.FindItemDefaultBinID("ICR", item.ItemID, ref wh));
            int special = NewBin(wh, 1);
            Assert.Equal(0, IC.FindItemDefaultBinID("ICR", item.ItemID, ref wh));
            w = IC.Warehouses[wh]; w.SpecialOrderBinID = special; w.Save();
            // After the second bin is set as the special order bin, the lookup for the
            // special-order stocking code returns it.
            Assert.Equal(special, IC.FindItemDefaultBinID_ByStockType(1, "ICR", item.ItemID, ref wh, (int)CoIC.IC_STOCKING_CODE.ICSTOCK_NEW_SPECIAL_ORDER));
            // An unknown transaction type throws ApplicationException.
            Assert.Throws<ApplicationException>(() => IC.FindItemDefaultBinID("XX", item.ItemID, ref wh));
        }

        [Fact]
        public void IssuesGoOutAtTheAverageCostOfTheReceipts() {
            CoICItem item = NewStockItem("AV");
            CoICWarehouse w = NewWarehouse(out int bin, out _);
            // Receipts of 2 at 10 and 2 at 20 total 60 over 4 units, an average of 15.
            PostJournal("R", item.ItemID, w.WarehouseID, bin, 2, 10);
            PostJournal("R", item.ItemID, w.WarehouseID, bin, 2, 20);
            int issue = PostJournal("I", item.ItemID, w.WarehouseID, bin, -1, 0);
            // Issuing one unit records TotalCost -15 in the ledger. The remaining 3 units carry
            // 45, and the last cost stays at the latest receipt's 20.
            Assert.Equal(-15, Connection.GetSingleDBValueDouble("TotalCost", "ICLedger", "TransactionID = " + issue + " AND ItemID = " + item.ItemID));
            CoICItem loaded = IC.Items[item.ItemID];
            Assert.Equal(15, (double)loaded.AvgCost);
            Assert.Equal(45, (double)loaded.OnHandCost);
            Assert.Equal(20, (double)loaded.LastCost);
        }
    }
}
