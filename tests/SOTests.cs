/*
 * Integration tests that drive the sales-order business layer against a live company database.
 * Each test builds a document through the connection's SO object, saves or posts it, and then
 * reads table rows back through Connection to check quantities, amounts, ledger balances and
 * statuses. Most tests start from NewOrder, which sets up the shared POSOWorld data and adds one
 * line priced 20, and several finish with Fulfill, which runs the consolidate, invoice and save
 * sequence in that order. Stock levels, balances and invoice totals are read before and after each
 * action and compared as differences, so the checks hold even when other tests have already
 * changed them. The xUnit collection attribute keeps these tests from running in parallel with
 * others in the same collection.
 */
using System;
using DG.DB;
using DG.EA.BL;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public partial class SOTests {
        /// <summary>
        /// Every access goes back to the connection singleton, so the tests keep no sales-order
        /// state of their own between calls.
        /// </summary>
        static CoSO SO => CoConnection.Instance.SO;

        /// <summary>
        /// Returns an unsaved order with one line. The optional argument lets a caller pass an RMA
        /// order instead of a new sales order, and qty may be negative for that case. With the
        /// price fixed at 20, a line of qty 3 is worth 60.
        /// </summary>
        static CoSOOrder NewOrder(double qty, CoSOOrder so = null) {
            // Called on every order so the customer, item and warehouse IDs read below are set up
            // before use.
            POSOWorld.Make();
            so = so ?? SO.CreateOrder();
            so.CustomerID = POSOWorld.CustomerID; so.BillToID = POSOWorld.CustomerID; so.WarehouseID = POSOWorld.WarehouseID;
            CoSOOrderDetail d = so.Details.Create();
            d.SetFromItem(POSOWorld.ItemID, POSOWorld.CustomerID, so.TransDate, qty, DG.DB.Utils.Basic.IDNull, POSOWorld.WarehouseID, so.BranchID, 1, DG.DB.Utils.Basic.IDNull);
            // Overrides whatever price SetFromItem chose, so every expected amount in these tests
            // is quantity times 20, e.g. 2 units give 40.
            d.Price = 20;
            so.Details.Add(d);
            return so;
        }

        /// <summary>A tax code of one authority that taxes the TAXABLE flag at the rate.</summary>
        static int TaxCode(string code, double rate) {
            CoSh sh = CoConnection.Instance.SH;
            CoShTaxAuthority a = sh.CreateTaxAuthority();
            a.TaxAuthority = code + "-A"; a.Description = code; a.Rate = rate; a.Active = true;
            // Flag 2 is the same TaxFlagID that the tax test puts on its order line, so that line
            // is taxed by this authority.
            a.Details.Add(new CoSHTaxAuthorityTaxFlag { TaxFlagID = 2 });
            a.Save();
            CoShTaxCode c = sh.CreateTaxCode();
            c.TaxCode = code; c.Description = code; c.Active = true;
            c.Details.Add(a);
            // The value returned by Save is used by the caller as the order's TaxCodeID.
            return c.Save();
        }

        /// <summary>
        /// The line amount is set to 60 (3 × 20) before CalcTax. A 10% code then gives tax 6, which
        /// is read straight from the SOOrders row, and a loaded total of 66.
        /// </summary>
        [Fact]
        public void SalesOrderSavesWithItsLinesTaxAndTotal() {
            CoSOOrder so = NewOrder(3);
            so.TaxCodeID = TaxCode("SOTAX10", 0.1);
            so.TaxDetails = CoConnection.Instance.SH.GetTaxDetails(so.TaxCodeID);
            so.Details[0].TaxFlagID = 2; so.Details[0].TaxFlag = 1; so.Details[0].Amount = 60;
            TaxEngine.CalcTax(so);
            CoShAgent agent = CoConnection.Instance.SH.CreateAgent();
            // The suffix taken from the order's tick count keeps agent numbers apart across runs.
            agent.AgentNumber = "SOREP" + so.TransDate.Ticks % 100000; agent.LastName = "Rep"; agent.PrefFullName = "Second Rep";
            var rep = so.AltSalesReps.Create();
            rep.SalesRepID = CoConnection.Instance.SH.InsertAgent(agent);
            so.AltSalesReps.Add(rep);
            so.Save();
            CoSOOrder loaded = SO.SalesOrders[so.SOID];
            Assert.Equal(POSOWorld.CustomerID, loaded.CustomerID);
            Assert.Equal(1, loaded.Details.Count);
            Assert.Equal(60, (double)loaded.Details[0].Amount);
            Assert.Equal(6, Connection.GetSingleDBValueDouble("Tax", "SOOrders", "SOID = " + so.SOID));
            Assert.Equal(rep.SalesRepID, loaded.AltSalesReps[0].SalesRepID);
            Assert.Equal(66, (double)loaded.Total);
        }
    
        /// <summary>
        /// The hold is set and released by SOID through SO, not through the order object, so each
        /// check reloads the order from SalesOrders to see the stored flag.
        /// </summary>
        [Fact]
        public void HeldOrderLoadsOnHoldUntilReleased() {
            CoSOOrder so = NewOrder(1);
            so.Save();
            SO.OnHoldSetOrder(so.SOID, DG.DB.Utils.Core.CO_BASE_TYPE_ENUM.SO_BASE_TYPE, 7);
            CoSOOrder held = SO.SalesOrders[so.SOID];
            Assert.True(held.OnHold);
            Assert.Equal(7, held.OnHoldCodeID);
            SO.OnHoldReleaseOrder(so.SOID, DG.DB.Utils.Core.CO_BASE_TYPE_ENUM.SO_BASE_TYPE, "Admin", DateTime.Today, DateTime.Today, false);
            Assert.False(SO.SalesOrders[so.SOID].OnHold);
        }
    
        [Fact]
        public void QuotePostsUpdatesAndDeletes() {
            // Load with IDNull initialises an empty quote before its fields are filled.
            POSOWorld.Make();
            CoSOQuote q = SO.CreateQuote();
            q.Load(DG.DB.Utils.Basic.IDNull);
            q.CustomerID = POSOWorld.CustomerID; q.BillToID = POSOWorld.CustomerID;
            CoSOQuoteDetail d = q.CreateQuoteDetail();
            d.ItemID = POSOWorld.ItemID; d.Description = "Widget"; d.Quantity = 2; d.UM = "POEA"; d.ConvFactor = 1; d.Price = 15; d.Bill = true; d.Stocked = true;
            q.Details.Add(d);
            // The ID returned by PostQuote is the key for the reload, update and delete that
            // follow.
            int id = SO.PostQuote(q);

            var loaded = SO.CreateQuote();
            loaded.Load(id);
            Assert.Equal(POSOWorld.CustomerID, loaded.CustomerID);
            Assert.Equal(2, loaded.Details[0].Quantity);
            loaded.Details[0].Quantity = 4;
            // Raising the loaded line from 2 to 4 and updating by ID must rewrite the detail row,
            // which is checked by SQL instead of by reloading.
            SO.UpdateQuote(id, loaded);
            Assert.Equal(4, Connection.GetSingleDBValueDouble("Quantity", "SOQuoteDetails", "QuoteID = " + id));

            // After the delete, the quote header row count for this ID must be zero.
            SO.DeleteQuote(id);
            Assert.Equal(0, Connection.GetSingleDBValueDouble("COUNT(*)", "SOQuotes", "QuoteID = " + id));
        }
    
        /// <summary>Fulfills the whole order the way the fulfillment screen does: consolidate, invoice, save.</summary>
        static CoSOFulfill Fulfill(int soID) {
            // The order of calls matters. ValidateAndConsolidate returns a new object that
            // replaces f, and that consolidated copy is the one invoiced and then saved, so the
            // invoice is stored together with the fulfillment.
            CoSOFulfill f = SO.Fulfills.Create();
            f.CreateFromSalesOrder(soID);
            f = f.ValidateAndConsolidate();
            f.CreateInvoiceFromFulfill();
            f.Save();
            return f;
        }

        [Fact]
        public void FulfillmentShipsStockAndInvoicesTheOrder() {
            // Adds stock first so that shipping 2 units cannot fail for lack of quantity on hand.
            POTests.Stock(4);
            double onHand = Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID);
            int cogsGL = Connection.GetSingleDBValueInt("CostOfGoodsGLID", "ICSalesCodes", "SalesCodeID = " + POSOWorld.SalesCodeID);
            double Balance(int gl) => Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + gl);
            int salesGL = Connection.GetSingleDBValueInt("SalesGLID", "ICSalesCodes", "SalesCodeID = " + POSOWorld.SalesCodeID);
            int receivable = POSOWorld.Account("11950", "PO/SO receivable", 2);
            // Balances are captured before the order so the asserts below compare movements. For
            // example, the sales account must drop by 40 (2 × 20) whatever it held before.
            double stock = Balance(POSOWorld.InventoryGLID), cogs = Balance(cogsGL), sales = Balance(salesGL), owed = Balance(receivable);
            double invoiced = Connection.GetSingleDBValueDouble("Invoices", "ARCustomers", "CustomerID = " + POSOWorld.CustomerID);
            CoSOOrder so = NewOrder(2);
            // The order is posted against this receivable account, so the invoice's charge can be
            // found on it below.
            so.GLID = receivable;
            so.Save();
            CoSOFulfill f = Fulfill(so.SOID);
            Assert.True(f.InvoiceID > 0);
            Assert.Equal(onHand - 2, Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID));
            Assert.Equal(2, Connection.GetSingleDBValueDouble("Shipped", "SOOrderDetails", "SOID = " + so.SOID));
            // the stock leaves at the cost the fulfillment took, to the sales code's cost of goods
            double cost = Connection.GetSingleDBValueDouble("Cost", "SOFulFillDetails", "FulfillID = " + f.FulfillID);
            Assert.True(cost > 0);
            // Both balances are compared in one tuple, so a single failure shows both values.
            // Inventory falls and cost of goods rises by the same cost the fulfillment recorded.
            Assert.Equal((stock - cost, cogs + cost), (Balance(POSOWorld.InventoryGLID), Balance(cogsGL)));
            // the invoice credits the line's sales account and charges the total to the receivable, on a balanced journal
            int journal = Connection.GetSingleDBValueInt("MAX(JournalID)", "GLJournalDetails", "GLID = " + receivable);
            Assert.Equal((sales - 40, owed + 40, 0d), (Balance(salesGL), Balance(receivable),
                Connection.GetSingleDBValueDouble("SUM(Amount)", "GLJournalDetails", "JournalID = " + journal)));
            Assert.Equal(invoiced + 40, Connection.GetSingleDBValueDouble("Invoices", "ARCustomers", "CustomerID = " + POSOWorld.CustomerID));
        }
    
        /// <summary>
        /// Stock of 1 covers the single unit that the picket takes.
        /// </summary>
        [Fact]
        public void PicketTakesTheOrderBinsUntilVoided() {
            POTests.Stock(1);
            CoSOOrder so = NewOrder(1);
            so.Save();
            string batch = "(Next)";
            // The batch argument goes in as "(Next)" by ref and comes back replaced by the batch
            // actually assigned, which the next assert checks.
            int picketID = SO.PostPicket("(Next)", new DG.Utils.CoLongs { so.SOID }, POSOWorld.WarehouseID, ref batch, DateTime.Today);
            Assert.NotEqual("(Next)", batch);
            Assert.Equal(picketID, Connection.GetSingleDBValueInt("PicketID", "SOOrderDetailBins", "SOID = " + so.SOID));
            CoSOFulfill f = SO.Fulfills.Create();
            // A fulfillment built from the order and the picket gets the picketed line.
            f.CreateFromSalesOrder(so.SOID, picketID);
            Assert.Equal(1, f.Details.Count);

            // Voiding must mark the picket "C" and remove its claim on the order's bins.
            SO.VoidPicket(picketID);
            Assert.Equal("C", Connection.GetSingleDBValueString("Status", "SOPickets", "PicketID = " + picketID));
            Assert.Equal(0, Connection.GetSingleDBValueDouble("COUNT(*)", "SOOrderDetailBins", "PicketID = " + picketID));
        }
    
        [Fact]
        public void ShipmentWithPackageShipsTheOrderLine() {
            POTests.Stock(3);
            CoSOOrder so = NewOrder(3);
            so.Save();
            CoSOShip ship = SO.CreateShipment;
            ship.CreateFromSalesOrder(so.SOID, false);
            CoSOShipPackage pack = ship.Packages.Create();
            // The tracking number embeds the SOID, so the reload check matches this run's package
            // only.
            pack.TrackingNumber = "1Z-" + so.SOID; pack.Weight = 2;
            ship.Packages.Add(pack);
            ship.Save();
            Assert.Equal(3, Connection.GetSingleDBValueDouble("Shipped", "SOOrderDetails", "SOID = " + so.SOID));
            var loaded = SO.CreateShipment;
            loaded.Load(ship.ShipmentID);
            Assert.Equal("1Z-" + so.SOID, loaded.Packages[0].TrackingNumber);
        }
    
        /// <summary>
        /// Saving the same shipment twice must update its package rather than insert a second row.
        /// </summary>
        [Fact]
        public void ShipmentSavedAgainKeepsOnePackageRow() {
            POTests.Stock(1);
            CoSOOrder so = NewOrder(1);
            so.Save();
            CoSOShip ship = SO.CreateShipment;
            ship.CreateFromSalesOrder(so.SOID, false);
            CoSOShipPackage pack = ship.Packages.Create();
            pack.TrackingNumber = "1Z-AGAIN-" + so.SOID; pack.Weight = 1;
            ship.Packages.Add(pack);
            ship.Save();
            ship.Save();
            Assert.Equal(1, Connection.GetSingleDBValueDouble("COUNT(*)", "SOShipmentPackages", "ShipmentID = " + ship.ShipmentID));
        }

        [Fact]
        public void ConsolidatedFulfillmentKeepsTheTrackingNumbersOfItsShipTo() {
            // No stock is added and nothing is saved here. The test only checks that data set on
            // the unconsolidated ShipTo survives ValidateAndConsolidate.
            CoSOOrder so = NewOrder(1);
            so.Save();
            CoSOFulfill f = SO.Fulfills.Create();
            f.CreateFromSalesOrder(so.SOID);
            f.ShipTos[0].TrackingNumbers = "1Z-SHIPTO-" + so.SOID;
            // the consolidated copy is what the fulfillment saves to its shipment row
            Assert.Equal("1Z-SHIPTO-" + so.SOID, f.ValidateAndConsolidate().ShipTos[0].TrackingNumbers);
        }

        [Fact]
        public void ShippedOrderIsInvoicedForWhatWasShippedAndItsLinesClose() {
            POTests.Stock(3);
            double OnHand() => Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID);
            double onHand = OnHand();
            CoSOOrder so = NewOrder(3);
            so.Save();
            // two shipments: one unit, then the rest
            for (int i = 0; i < 2; i++) {
                CoSOShip ship = SO.CreateShipment;
                ship.CreateFromSalesOrder(so.SOID, false);
                // The first shipment is cut to one unit on both the detail and its first bin so
                // that the two agree. The second shipment is created from what remains open, the
                // other 2 units.
                if (i == 0) { ship.Details[0].Quantity = 1; ship.Details[0].Bins[0].Quantity = 1; }
                ship.Save();
            }
            CoSOFulfill f = Fulfill(so.SOID);
            // One fulfillment after two shipments invoices all 3 shipped units, 3 × 20 = 60, and
            // stock falls by 3 in total, not by twice that.
            Assert.Equal(60, Connection.GetSingleDBValueDouble("Total", "ARInvoices", "InvoiceID = " + f.InvoiceID));
            Assert.Equal(onHand - 3, OnHand());
            Assert.Equal((3d, 3d, 3d, 2), (Connection.GetSingleDBValueDouble("Shipped", "SOOrderDetails", "SOID = " + so.SOID),
                Connection.GetSingleDBValueDouble("Fulfilled", "SOOrderDetails", "SOID = " + so.SOID),
                Connection.GetSingleDBValueDouble("Billed", "SOOrderDetails", "SOID = " + so.SOID),
                Connection.GetSingleDBValueInt("DetailStatusID", "SOOrderDetails", "SOID = " + so.SOID)));
        }

        [Fact]
        public void CorrectingFulfillmentVoidsTheOriginal() {
            POTests.Stock(2);
            CoSOOrder so = NewOrder(2);
            so.Save();
            CoSOFulfill f = Fulfill(so.SOID);
            var original = SO.Fulfills.Create();
            // The same fulfillment and invoice are loaded twice. The first copy is marked for
            // void, and the second, loaded with an extra flag, is invoiced as the replacement.
            original.Load(f.FulfillID, f.InvoiceID, false, true);
            original.SetForVoid(false, true, false);
            var fix = SO.Fulfills.Create();
            fix.Load(f.FulfillID, f.InvoiceID, false, true, true);
            fix.CreateInvoiceFromFulfill();
            // Posting the correction voids the original row and saves the replacement under a new
            // FulfillID. The order still shows 2 shipped, so the correction neither re-ships nor
            // un-ships.
            SO.PostCorrectingFulfill(fix, original, POSOWorld.Period, "wrong price", "");
            Assert.True(Connection.GetSingleDBValueBool("Void", "SOFulfills", "FulfillID = " + f.FulfillID));
            Assert.NotEqual(f.FulfillID, fix.FulfillID);
            Assert.Equal(2, Connection.GetSingleDBValueDouble("Shipped", "SOOrderDetails", "SOID = " + so.SOID));
        }
    
        [Fact]
        public void ReturnAuthorizationTakesTheItemBackOnCredit() {
            POTests.Stock(1);
            double onHand = Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID);
            // An RMA order with quantity -1 reuses NewOrder's setup. It must be stored with base
            // type 2 and its line flagged as a return.
            CoSOOrder rma = NewOrder(-1, SO.CreateRMAOrder());
            rma.Save();
            Assert.Equal(2, SO.GetSOBaseTypeID(rma.SOID));
            Assert.True(SO.RMAOrders[rma.SOID].Details[0].IsRMAReturn);
            CoSOFulfill f = Fulfill(rma.SOID);
            // Fulfilling the return issues a credit of -1 × 20 = -20 and puts the unit back on
            // hand.
            Assert.Equal(-20, Connection.GetSingleDBValueDouble("Total", "ARInvoices", "InvoiceID = " + f.InvoiceID));
            Assert.Equal(onHand + 1, Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID));
        }
    
        [Fact]
        public void ForeignCurrencyOrderKeepsItsPricesAndShipsItsFreight() {
            POTests.Stock(1);
            CoSOOrder so = NewOrder(1);
            // With a conversion rate of 2, the order's price of 20 is stored in the detail row as
            // 10, while the loaded order shows 20 again in its own currency.
            so.Currency = new privilix.mivonex.common.Currency("EUR"); so.ConversionRate = 2m; so.Freight = 8;
            so.Save();
            Assert.Equal(10, Connection.GetSingleDBValueDouble("Price", "SOOrderDetails", "SOID = " + so.SOID));
            CoSOOrder loaded = SO.SalesOrders[so.SOID];
            Assert.Equal("EUR", loaded.Currency.IsoCurrencyCode);
            Assert.Equal(20, (double)loaded.Details[0].Price);
            // The order's freight of 8 stays unshipped until a shipment carries 8 of freight,
            // after which the reloaded order shows 0.
            Assert.Equal(8, (double)loaded.UnShippedFreight);

            CoSOShip ship = SO.CreateShipment;
            ship.CreateFromSalesOrder(so.SOID, false);
            ship.Freight = 8;
            ship.Save();
            var shipped = SO.CreateShipment;
            shipped.Load(ship.ShipmentID);
            Assert.Equal("EUR", shipped.TransactionCurrency.IsoCurrencyCode);
            Assert.Equal(0, (double)SO.SalesOrders[so.SOID].UnShippedFreight);
        }
    
        [Fact]
        public void ForeignCurrencyOrderKeepsItsDiscountAfterSaving() {
            // The discount of 4 must still read 4 on the same in-memory order after Save, not the
            // amount converted at the rate of 2.
            CoSOOrder so = NewOrder(1);
            so.Currency = new privilix.mivonex.common.Currency("EUR"); so.ConversionRate = 2m; so.Discount = 4;
            so.Save();
            Assert.Equal(4, (double)so.Discount);
        }
    
        [Fact]
        public void FulfillmentOfMoreThanWasOrderedIsFlagged() {
            POTests.Stock(3);
            CoSOOrder so = NewOrder(2);
            so.Save();
            CoSOFulfill f = SO.Fulfills.Create();
            f.CreateFromSalesOrder(so.SOID);
            // Only the detail quantity is raised from 2 to 3. Its bins keep the quantity they were
            // created with, so validation reports both over-fulfillment and a bin mismatch.
            f.Details[0].Quantity = 3;
            f.ValidateAndConsolidate();
            var messages = new System.Collections.Generic.List<string>();
            // ValidateMessage is read by index into plain strings so Assert.Contains can match on
            // part of a message.
            for (int i = 0; i < f.ValidateMessage.Count; i++) messages.Add(f.ValidateMessage[i].Message);
            Assert.Contains(messages, m => m.Contains("more than was ordered"));
            Assert.Contains(messages, m => m.Contains("bin distribution does not match"));
        }
    
        [Fact]
        public void OrderTotalLeavesOutCanceledAndUnbilledLinesAndTakesDiscountAndFreight() {
            CoSOOrder so = NewOrder(4);
            so.Details[0].Canceled = 1;
            CoSOOrderDetail free = so.Details.Create();
            free.SetFromItem(POSOWorld.ItemID, POSOWorld.CustomerID, so.TransDate, 1, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, so.BranchID, 1, DG.DB.Utils.Basic.IDNull);
            // A line with Bill false adds nothing to the total, even though it is priced 50.
            free.Price = 50; free.Bill = false;
            so.Details.Add(free);
            so.DiscountRate = 0.1; so.Freight = 5;
            so.Save();
            // 3 billed of 4 at 20 = 60, less 10% = 54, plus 5 freight; the unbilled line adds nothing.
            Assert.Equal(59, (double)SO.SalesOrders[so.SOID].Total);
        }
    
        [Fact]
        public void KitPriceIsSpreadOverItsPartsInCents() {
            CoSOOrderDetail kit = new CoSOOrderDetail();
            // Two components of quantity 1 and weighting 0.5 each split a kit price of 25 into
            // 12.5 and 12.5.
            for (int i = 0; i < 2; i++) kit.KitComponents.Add(new CoSOOrderDetail { KitComponentQuantity = 1, KitComponentWeighting = 0.5 });
            kit.CalculateNewKitPurchasePrice(25, 0);
            Assert.Equal((12.5, 12.5), ((double)kit.KitComponents[0].Price, (double)kit.KitComponents[1].Price));
        }

        [Fact]
        public void SerializedUnitIsAllocatedOnTheOrderAndFulfilledByItsNumber() {
            // The serial number comes from the current tick count, so each run stocks a new unit.
            // The sum check just after shows the unit is in stock exactly once.
            string serial = "PSN" + DateTime.Now.Ticks % 100000000;
            POTests.StockSerial(serial);
            Assert.Equal(1, Connection.GetSingleDBValueDouble("SUM(Quantity)", "ICInventory", "SerialNumber = '" + serial + "'"));
            CoSOOrder so = SO.CreateOrder();
            so.CustomerID = POSOWorld.CustomerID; so.BillToID = POSOWorld.CustomerID; so.WarehouseID = POSOWorld.WarehouseID;
            CoSOOrderDetail d = so.Details.Create();
            d.SetFromItem(POSOWorld.SerialItemID, POSOWorld.CustomerID, so.TransDate, 1, DG.DB.Utils.Basic.IDNull, POSOWorld.WarehouseID, so.BranchID, 1, DG.DB.Utils.Basic.IDNull);
            // Setting the serial on the line's first bin allocates that specific unit to the
            // order. The fulfillment then takes it out, leaving the serial's quantity sum at 0.
            d.Bins[0].SerialNumber = serial;
            so.Details.Add(d);
            so.Save();
            Fulfill(so.SOID);
            Assert.Equal(0, Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "SerialNumber = '" + serial + "'"));
        }
    }
}
