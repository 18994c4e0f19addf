using System;
using DG.DB;
using DG.EA.BL;
using Xunit;
using Basic = DG.DB.Utils.Basic;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class ICTests {
        static CoIC IC => CoConnection.Instance.IC;
        static int _seq;
        static string Uniq(string prefix) => prefix + DateTime.Now.ToString("HHmmssff") + (++_seq);

        static int NewUnit(string prefix) {
            CoICUnit u = IC.Units.Create();
            u.TextID = Uniq(prefix); u.Description = "Unit " + u.TextID; u.Active = true;
            u.Save();
            return u.ID;
        }

        static int NewCategory() {
            CoICCategory c = IC.CreateCategory();
            c.Category = Uniq("CAT"); c.Description = "Category"; c.Active = true;
            return IC.InsertCategory(c);
        }

        static int NewAccount(int typeID) {
            CoGLAccount a = CoConnection.Instance.GL.CreateAccount();
            a.AccountNumber = Uniq("IC"); a.AccountName = "IC account " + a.AccountNumber; a.AccountTypeID = typeID;
            return CoConnection.Instance.GL.InsertAccount(a);
        }

        static CoICWarehouse NewWarehouse(out int standardBin, out int defectiveBin) {
            CoICWarehouse w = IC.CreateWarehouse();
            w.Warehouse = Uniq("WH"); w.Description = "Warehouse " + w.Warehouse; w.WarehouseTypeID = 1;
            w.BranchID = DG.Environment.Common.BranchID; w.CostingTypeID = 1; w.Active = true;
            w.Save();
            standardBin = NewBin(w.WarehouseID, 1); defectiveBin = NewBin(w.WarehouseID, 2);
            w = IC.Warehouses[w.WarehouseID];
            w.DefaultStandardBinID = standardBin; w.DefaultDefectiveBinID = defectiveBin;
            w.Save();
            return w;
        }

        static int NewBin(int warehouseID, int stockTypeID) {
            CoICBin b = IC.CreateBin();
            b.WarehouseID = warehouseID; b.Bin = Uniq("B"); b.StockTypeID = stockTypeID; b.ProtectionFlag = 1; b.Active = true;
            b.Save();
            return b.BinID;
        }

        /// <summary>A receipt (R), issue (I) or cost adjustment (CA) journal of one line, saved and posted.</summary>
        static int PostJournal(string type, int itemID, int warehouseID, int binID, double qty, double cost) {
            CoICJournal j = IC.CreateJournal();
            CoGLPeriod p = IC.GetPostPeriod();
            j.JournalNumber = "(Next)"; j.JournalType = type; j.TransDate = DateTime.Today; j.Description = "Journal " + type;
            j.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(p, j.TransDate);
            j.Period = CoConnection.Instance.GL.MakePostPeriod(p, j.DatePeriod);
            CoICJournalDetail d = j.CreateJournalDetail();
            d.ItemID = itemID; d.Quantity = qty; d.Cost = cost; d.StockTypeID = 1;
            int wh = warehouseID;
            CoICDetailBin bin = IC.FindItemDefaultBin(type == "I" ? "ICI" : "ICR", itemID, ref wh);
            bin.BinID = binID; bin.Populate(); bin.Quantity = qty;
            d.Bins.Add(bin);
            j.Details.Add(d);
            return j.Save();
        }

        static CoICItem NewItem(string prefix, int umID, int catID, Action<CoICItem> fill = null) {
            CoICItem item = IC.CreateItem();
            item.Item = Uniq(prefix); item.Description = "Item " + item.Item;
            item.UMID = umID; item.CategoryID = catID; item.Cost = 10;
            fill?.Invoke(item);
            item.Save();
            return item;
        }

        [Fact]
        public void ItemSavesWithUnitsPricesSubstitutesRelatedOEMAndMaterials() {
            int ea = NewUnit("EA"), box = NewUnit("BX"), cat = NewCategory();
            CoICItem part = NewItem("P", ea, cat);
            var level = new CoARPriceLevel { PriceLevel = Uniq("PL"), Description = "Retail", Active = true };
            level.Save();
            CoICItem item = NewItem("I", ea, cat, i => {
                CoICItemUnit u = i.Units.Create(); u.UMID = box; u.ConvFactor = 12; i.Units.Add(u);
                CoICItemPrice p = i.Prices.Create(Basic.IDNull); p.PriceLevelID = level.ID; p.Method = "A"; p.Price = 25; p.Quantity = 1; i.Prices.Add(p);
                CoICItemSubstitute s = i.Substitutes.Create(); s.SubstituteID = part.ItemID; i.Substitutes.Add(s);
                CoICItemRelatedItem r = i.RelatedItems.Create(); r.RelatedItemID = part.ItemID; i.RelatedItems.Add(r);
                CoICItemOEMNumber o = i.OEMNumbers.Create(); o.Number = "OEM-1"; i.OEMNumbers.Add(o); Assert.Equal(0, i.Vendors.Count);
                CoICItemMaterial m = i.Materials.Create(); m.MaterialID = part.ItemID; m.Quantity = 2; i.Materials.Add(m);
            });

            CoICItem loaded = IC.Items[CoICItem.GetIDForNumber(item.Item)];
            Assert.Equal(item.Description, loaded.Description);
            Assert.Equal(2, loaded.Units.Count);
            Assert.Equal(25, (double)loaded.Prices[0].Price);
            Assert.Equal(part.ItemID, loaded.Substitutes[0].SubstituteID);
            Assert.Equal(part.ItemID, loaded.RelatedItems[0].RelatedItemID);
            Assert.Equal("OEM-1", loaded.OEMNumbers[0].Number);
            Assert.Equal(2, loaded.Materials[0].Quantity);

            var code = new CoICWarrantyCode { WarrantyTypeID = 1, WarrantyCode = Uniq("W"), Description = "One year", Active = true };
            code.Save();
            CoICItemWarranty w = loaded.Warranties.Create();
            w.ItemID = loaded.ItemID; w.WarrantyCodeID = code.WarrantyCodeID; w.StartDate = DateTime.Today; w.Active = true;
            w.Save();
            Assert.Equal("One year", IC.Items[loaded.ItemID].Warranties[0].WarrantyDescription);
        }
    
        [Fact]
        public void CodesInsertUpdateLoadAndDelete() {
            int gl = NewAccount(1);
            CoICCategory cat = IC.CreateCategory(); cat.Category = Uniq("C"); cat.Active = true;
            int catID = IC.InsertCategory(cat);
            cat.Description = "Renamed"; IC.UpdateCategory(catID, cat);
            Assert.Equal("Renamed", Connection.GetSingleDBValueString("Description", "ICCategories", "CategoryID = " + catID));
            IC.DeleteCategory(catID);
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
            Assert.False(IC.CreateAdjustmentCode().Load(adjID));

            CoICReturnCode rc = IC.CreateReturnCode(); rc.ReturnCode = Uniq("RT"); rc.StockTypeID = 2; rc.Active = true;
            int rcID = rc.Save();
            CoICReturnCode loadedRc = IC.CreateReturnCode();
            Assert.True(loadedRc.Load(rcID));
            Assert.Equal(2, loadedRc.StockTypeID);
            Assert.True(IC.DeleteReturnCode(rcID));
        }
    
        [Fact]
        public void WarehouseBinsDefaultsAndOnHand() {
            CoICWarehouse w = NewWarehouse(out int standard, out int defective);
            int special = NewBin(w.WarehouseID, 1);
            CoICItem item = NewItem("WI", NewUnit("EA"), NewCategory(), i => {
                CoICItemBinDefault d = new CoICItemBinDefault { TranType = "ICR", WarehouseID = w.WarehouseID, BinID = special };
                i.BinDefaults.Add(d);
            });
            int wh = w.WarehouseID;
            Assert.Equal(special, IC.FindItemDefaultBinID("ICR", item.ItemID, ref wh));
            Assert.Equal(standard, IC.FindItemDefaultBinID("ICI", item.ItemID, ref wh));
            Assert.Equal(defective, IC.FindItemDefaultBinID_ByStockType(2, "ICI", item.ItemID, ref wh));

            PostJournal("R", item.ItemID, w.WarehouseID, special, 5, 4);
            double onHand = 0, available = 0;
            IC.GetOnHandAndAvailableQuantitybyWarehouse(item.ItemID, w.WarehouseID, ref onHand, ref available);
            Assert.Equal(5, onHand);
            Assert.Equal(5, available);
            Assert.Equal(5, IC.GetOnHandQuantitybyWarehouse(item.ItemID, w.WarehouseID));
            Assert.Equal(5, IC.GetOnHandQuantitybyBin(item.ItemID, w.WarehouseID, special));
            Assert.Equal(0, IC.GetOnHandQuantitybyBin(item.ItemID, w.WarehouseID, standard));
        }
    }
}
