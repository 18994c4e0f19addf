/*
 * Tests purchasing from end to end: orders, quotes, receipts, returns to vendor, vouchers and
 * revisions. POSOWorld.Make builds one shared set of accounts, vendor, customer, warehouse, bin,
 * codes and items, and keeps their IDs in static fields. Tests then chain the helpers NewOrder,
 * Receive and Voucher, and check database columns and GL account balances. Every test that uses
 * those IDs calls Make first, directly or through a helper. Tests in the "Company" xUnit
 * collection never run in parallel with each other, so balance and count snapshots taken before an
 * action stay valid.
 */
using System;
using DG.DB;
using DG.EA.BL;
using Xunit;

namespace DG.EA.Tests {
    /// <summary>
    /// What the PO and SO tests buy and sell, made once through the modules' own Create/Insert
    /// calls: GL accounts, a vendor, a warehouse with a bin, a category, an inventory code and a
    /// stocked item.
    /// </summary>
    internal static class POSOWorld {
        /// <summary>
        /// Set only at the end of Make, so later calls reuse the stored IDs instead of inserting a
        /// second set of records; if a step throws, the next call starts again from the top.
        /// </summary>
        static bool _made;
        /// <summary>
        /// All of these stay 0 until Make has run; NewOrder relies on 0 meaning "use ItemID".
        /// </summary>
        public static int CustomerID, VendorID, WarehouseID, BinID, ItemID, SerialItemID, InventoryGLID, CategoryID, InventoryCodeID, SalesCodeID;

        /// <summary>
        /// The order of steps matters: vendor, category, inventory code, sales code and unit must
        /// exist before Item runs, because Item reads their IDs from the static fields.
        /// </summary>
        public static void Make() {
            if (_made) return;
            // The sales currency and shipment stores lie beside the program and are keyed by order and
            // shipment number: a new company starts without them.
            foreach (string store in new[] { "SalesOrderCurrencyStore.json", "ShipmentStore.json" })
                System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DG.Environment.Common.ExecutingAppPath), store));
            CoConnectionInstance co = CoConnection.Instance;
            // Account returns the new account's ID; the inventory account's ID is kept because
            // receipt and voucher tests compare its balance before and after.
            InventoryGLID = Account("14950", "PO/SO inventory", 3);
            int adj = Account("59950", "PO/SO inventory adjustments", 19);

            // The vendor takes its ID from InsertVendor's return value.
            CoAPVendor v = co.AP.CreateVendor();
            v.VendorNumber = "POSO-V1"; v.VendorName = "Parts Vendor"; v.Active = true;
            VendorID = co.AP.InsertVendor(v);

            // The customer is written with UpdateCustomer, and its ID is then read back from the
            // object rather than from a return value.
            CoARCustomer c = co.AR.CreateCustomer();
            c.CustomerNumber = "POSO-C1"; c.CustomerName = "Buyer"; c.BranchID = co.GL.Branches.DefaultBranchID; c.Active = true;
            co.AR.UpdateCustomer(c.CustomerID, c);
            CustomerID = c.CustomerID;

            // The warehouse's ID is read after Save and must be stored before the bin is built,
            // because the bin names WarehouseID.
            CoICWarehouse w = co.IC.CreateWarehouse();
            w.Warehouse = "POSO-W1"; w.Description = "Main warehouse"; w.Active = true; w.WarehouseTypeID = 1; w.CostingTypeID = 1;
            w.BranchID = co.GL.Branches.DefaultBranchID;
            w.Save();
            WarehouseID = w.WarehouseID;
            CoICBin b = co.IC.CreateBin();
            b.Bin = "A1"; b.Description = "Shelf A1"; b.WarehouseID = WarehouseID; b.StockTypeID = 1; b.Active = true;
            b.Save();
            BinID = b.BinID;

            CoICCategory cat = co.IC.CreateCategory();
            cat.Category = "POSO-PARTS"; cat.Description = "Parts"; cat.Active = true;
            // CategoryID and InventoryCodeID must be set here, before Item reads them for both
            // items.
            CategoryID = co.IC.InsertCategory(cat);
            CoICInventoryCode ic = co.IC.CreateInventoryCode();
            ic.InventoryCode = "POSO-INV"; ic.Description = "Inventory"; ic.InventoryGLID = InventoryGLID; ic.AdjGLID = adj; ic.Active = true;
            InventoryCodeID = co.IC.InsertInventoryCode(ic);

            CoICSalesCode sc = co.IC.CreateSalesCode();
            sc.SalesCode = "POSO-SALES"; sc.Description = "Sales"; sc.Active = true;
            // Sales and sales adjustments share one account, and cost of goods and cost applied
            // share another.
            sc.SalesGLID = Account("40950", "PO/SO sales", 16); sc.SalesAdjGLID = sc.SalesGLID;
            sc.CostOfGoodsGLID = Account("50950", "PO/SO cost of goods", 18); sc.CostOfGoodsAppliedGLID = sc.CostOfGoodsGLID;
            SalesCodeID = sc.Save();

            CoICUnit um = co.IC.Units.Create();
            // "POEA" is also the purchase unit of each item's vendor row and the unit of the quote
            // line.
            um.TextID = "POEA"; um.Description = "Each"; um.Active = true;
            um.Save();

            // Two items share the unit and codes; only the second is serialized, for StockSerial.
            ItemID = Item("POSO-WIDGET", um.ID, false);
            SerialItemID = Item("POSO-SERIAL", um.ID, true);
            _made = true;
        }

        /// <summary>
        /// Builds an active item with cost 10 and one preferred vendor row at cost 10 and factor 1,
        /// then returns the ID it gets on Save. Tests derive their expected amounts from that cost:
        /// 4 units received post 40.
        /// </summary>
        static int Item(string number, int umID, bool serialized) {
            CoICItem item = CoConnection.Instance.IC.CreateItem();
            item.UMID = umID; item.Serialized = serialized;
            item.Item = number; item.Description = number; item.CategoryID = CategoryID; item.InventoryCodeID = InventoryCodeID; item.SalesCodeID = SalesCodeID;
            item.Cost = 10; item.Active = true;
            // The vendor's cost fixes what a purchase line costs, whatever the stock's average cost is.
            CoICItemVendor iv = item.Vendors.Create();
            iv.VendorID = VendorID; iv.Cost = 10; iv.PurchaseUM = "POEA"; iv.ConvFactor = 1; iv.Preferred = true;
            item.Vendors.Add(iv);
            item.Save();
            return item.ItemID;
        }

        /// <summary>Today's date period and post period, as the AP period set-up makes them.</summary>
        public static int DatePeriod => CoConnection.Instance.GL.MakeDatePeriod(CoConnection.Instance.AP.GetPostPeriod(), DateTime.Today);
        /// <summary>
        /// Computed anew on every access from the AP post period and DatePeriod, so each receipt,
        /// transfer and voucher asks for today's periods again.
        /// </summary>
        public static int Period => CoConnection.Instance.GL.MakePostPeriod(CoConnection.Instance.AP.GetPostPeriod(), DatePeriod);

        /// <summary>
        /// The type number is passed through as given, and the ID from InsertAccount is returned.
        /// </summary>
        internal static int Account(string number, string name, int type) {
            CoGLAccount a = CoConnection.Instance.GL.CreateAccount();
            a.AccountNumber = number; a.AccountName = name; a.AccountTypeID = type; a.Active = true;
            return CoConnection.Instance.GL.InsertAccount(a);
        }
    }

    [Collection("Company")]
    public partial class POTests {
        /// <summary>
        /// SetFromItem fills the line from the item and its vendor row for quantity 5 and reports
        /// success. A separate order object then loads the saved ID to prove the line was stored.
        /// </summary>
        [Fact]
        public void PurchaseOrderSavesAndLoadsBack() {
            POSOWorld.Make();
            CoPOOrder po = CoConnection.Instance.PO.CreateOrder();
            po.VendorID = POSOWorld.VendorID;
            CoPOOrderDetail d = po.CreateOrderDetail();
            Assert.True(d.SetFromItem(POSOWorld.ItemID, POSOWorld.VendorID, true, 5, po.BranchID, POSOWorld.WarehouseID, POSOWorld.BinID));
            po.Details.Add(d);
            int id = po.Save();

            var loaded = CoConnection.Instance.PO.CreateOrder();
            loaded.Load(id);
            Assert.Equal(POSOWorld.VendorID, loaded.VendorID);
            Assert.Equal(1, loaded.Details.Count);
            Assert.Equal(5, loaded.Details[0].Quantity);
        }

        /// <summary>
        /// Needs no shared records; ID plus 1000000 is assumed to have no row, so Load must return
        /// false there.
        /// </summary>
        [Fact]
        public void OrderTypeLoadsOnlyWhenItsRowIsThere() {
            var t = new CoPOOrderType { OrderType = "Blanket", Description = "Blanket order" };
            int id = t.Save();
            var loaded = new CoPOOrderType();
            Assert.True(loaded.Load(id));
            Assert.Equal("Blanket order", loaded.Description);
            Assert.False(new CoPOOrderType().Load(id + 1000000));
        }

        [Fact]
        public void QuoteModeOrderKeepsToTheQuoteOrderTables() {
            POSOWorld.Make();
            // Takes the row count of the regular order table so the quote-mode save can be shown
            // to leave it unchanged.
            double orders = Connection.GetSingleDBValueDouble("COUNT(*)", "POOrders", "1 = 1");
            CoPOOrder q = CoConnection.Instance.PO.CreateOrder();
            q.SetToQPOMode();
            int id = NewOrder(3, q);
            // The loading object must also be put in quote mode before Load, so that it reads the
            // same tables the order was saved to.
            var loaded = new CoPOOrder();
            loaded.SetToQPOMode();
            loaded.Load(id);
            Assert.Equal(3, loaded.Details[0].Quantity);
            Assert.Equal(orders, Connection.GetSingleDBValueDouble("COUNT(*)", "POOrders", "1 = 1"));
        }
    
        [Fact]
        public void ReceiptOfPurchaseOrderPutsStockOnHand() {
            // The order has its own receipt account, so that account starts at 0 and its balance
            // can be checked exactly. The inventory account is shared between tests, so it is
            // compared to a snapshot instead.
            CoPOOrder po = AccruingOrder();
            int poID = NewOrder(4, po);
            double stock = Balance(POSOWorld.InventoryGLID);
            CoPOReceipt r = CoConnection.Instance.PO.CreateReceipt();
            r.LoadFromPO(poID, DG.DB.Utils.Core.BaseTypes.btPO, CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT);
            // Each receipt in this class sets its date and periods after LoadFromPO and before
            // Save.
            r.TransDate = DateTime.Today; r.DatePeriod = POSOWorld.DatePeriod; r.Period = POSOWorld.Period;
            Assert.Equal(1, r.Details.Count);
            int receiptID = r.Save();
            Assert.True(receiptID > 0);
            // 4 received on the order's only line; stock rises by 4 × 10 = 40, and the receipt
            // account falls to -40.
            Assert.Equal(4, Connection.GetSingleDBValueDouble("Received", "POOrderDetails", "POID = " + poID));
            // the stock takes the received cost from the order's receipt account
            Assert.Equal(stock + 40, Balance(POSOWorld.InventoryGLID));
            Assert.Equal(-40, Balance(po.GLID));
        }

        [Fact]
        public void ReceiptOfUnnumberedOrderLineGivesTheNextLineNumber() {
            POSOWorld.Make();
            CoPOReceipt r = CoConnection.Instance.PO.CreateReceipt();
            // Lines built by NewOrder carry no line number, so the receipt's next number starts at
            // "1".
            r.LoadFromPO(NewOrder(2), CoConstPurchases.BASETYPEID_PO, CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT);
            Assert.Equal("", r.Details[0].LineNumber);
            Assert.Equal("1", r.GetNextLineNumber());
        }

        [Fact]
        public void ReturnToVendorOrderSavesAsReturnLines() {
            POSOWorld.Make();
            // A negative quantity on an order made by CreateRTVOrder.
            int id = NewOrder(-2, CoConnection.Instance.PO.CreateRTVOrder());
            // A plain CoPOOrder, with no mode set, loads as an RTV order, so the mode is read from
            // the stored order.
            var rtv = new CoPOOrder();
            rtv.Load(id);
            Assert.True(rtv.RTVMode);
            Assert.Equal(CoConstPurchases.BASETYPEID_RTVSHIPMENT, CoConnection.Instance.PO.GetPOBaseTypeID(id));
            Assert.True(rtv.Details[0].IsRTVReturn);
            Assert.Equal(-2, rtv.Details[0].Quantity);
        }

        [Fact]
        public void ReturnLineOfAnOrderShipsStockBackToTheVendor() {
            // Two units are received first so that there is stock to ship back.
            Stock(2);
            double onHand = Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID);
            // A negative line on an ordinary order, received with the RTV shipment transaction
            // type, lowers on-hand by 1 and leaves Received at -1.
            int poID = NewOrder(-1);
            CoPOReceipt r = CoConnection.Instance.PO.CreateReceipt();
            r.LoadFromPO(poID, CoConstPurchases.BASETYPEID_PO, CoConstPurchases.TRANSACTIONTYPEID_RTVSHIPMENT);
            r.TransDate = DateTime.Today; r.DatePeriod = POSOWorld.DatePeriod; r.Period = POSOWorld.Period;
            Assert.Equal(-1, r.Details[0].Quantity);
            r.Save();
            Assert.Equal(onHand - 1, Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID));
            Assert.Equal(-1, Connection.GetSingleDBValueDouble("Received", "POOrderDetails", "POID = " + poID));
        }

        [Fact]
        public void ReturnToVendorOrderShipsWhatWasTransferredAndCreditsTheVendor() {
            Stock(2);
            CoPOOrder rtv = AccruingOrder(CoConnection.Instance.PO.CreateRTVOrder());
            int poID = NewOrder(-2, rtv);
            // On-hand is read after the RTV order is saved but before the transfer, so the final
            // check covers transfer and shipment together.
            double onHand = Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID);
            CoICTransfer t = CoConnection.Instance.IC.CreateTransfer();
            // The transfer is built from the RTV order for the world's warehouse; the shipment is
            // then loaded with the RTV shipment base type rather than the PO one.
            t.CreateFromRTVPO(poID, false, POSOWorld.WarehouseID);
            t.TransferNumber = "(Next)"; t.TransDate = DateTime.Today; t.DatePeriod = POSOWorld.DatePeriod; t.Period = POSOWorld.Period;
            t.Save();
            CoPOReceipt r = CoConnection.Instance.PO.CreateReceipt();
            r.LoadFromPO(poID, CoConstPurchases.BASETYPEID_RTVSHIPMENT, CoConstPurchases.TRANSACTIONTYPEID_RTVSHIPMENT);
            r.TransDate = DateTime.Today; r.DatePeriod = POSOWorld.DatePeriod; r.Period = POSOWorld.Period;
            Assert.Equal(-2, Assert.Single(r.Details).Quantity);
            r.Save();
            Assert.Equal(onHand - 2, Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID));
            // the vendor owes the returned cost back: the order's account is debited
            Assert.Equal(20, Balance(rtv.GLID));
        }

        [Fact]
        public void VoucherForReceiptVouchersItsCosts() {
            CoPOOrder po = AccruingOrder();
            // 3 units received at 10 leave -30 on the order's account before the voucher.
            int receiptID = Receive(NewOrder(3, po));
            CoAPVoucher v = Voucher(receiptID);
            Assert.Equal(1, v.PODetails.Count);
            int id = v.Save();
            Assert.Equal(3, Connection.GetSingleDBValueDouble("Vouchered", "POReceiptDetails", "ReceiptID = " + receiptID));
            Assert.Equal(0, Connection.GetSingleDBValueDouble("UnVouchered", "POReceipts", "ReceiptID = " + receiptID));
            Assert.Equal(30, Connection.GetSingleDBValueDouble("Total", "APVouchers", "VoucherID = " + id));
            // the vendor's payable takes the total, and the account that the receipt credited is cleared
            Assert.Equal(-30, Balance(v.GLID));
            // The voucher debits the 30 that the receipt credited, bringing the account back to 0,
            // and its own payable account takes -30.
            Assert.Equal(0, Balance(po.GLID));
        }

        [Fact]
        public void VoucherAboveTheReceivedCostPutsTheDifferenceOnTheStock() {
            CoPOOrder po = AccruingOrder();
            CoAPVoucher v = Voucher(Receive(NewOrder(2, po)));
            double stock = Balance(POSOWorld.InventoryGLID);
            // After the price changes to 11, PopulateCosts is called so the line's costs follow
            // the new price before Save.
            v.PODetails[0].Price = 11; v.PODetails[0].PopulateCosts();
            v.Save();
            Assert.Equal(-22, Balance(v.GLID));
            Assert.Equal(0, Balance(po.GLID));
            // 2 units at 11 make 22 payable. The receipt credited only 20, which the voucher
            // clears, so the 2 of difference lands on the inventory account.
            Assert.Equal(stock + 2, Balance(POSOWorld.InventoryGLID));
        }

        /// <summary>
        /// Shared by AccruingOrder and Voucher and appended to their prefixes, so each call makes a
        /// new account number: the first call gives "21951" or "20951", and the next call "21952"
        /// or "20952".
        /// </summary>
        static int _accounts;
        /// <summary>
        /// Reads the account's current balance and casts it to double to match the doubles the
        /// asserts compare.
        /// </summary>
        static double Balance(int id) => (double)CoGLAccounts.GetFromID(id).Balance;

        /// <summary>An order whose receipts credit an account of their own.</summary>
        static CoPOOrder AccruingOrder(CoPOOrder po = null) {
            POSOWorld.Make();
            // A given order, such as an RTV order, keeps its mode and only gets the new account.
            po = po ?? CoConnection.Instance.PO.CreateOrder();
            po.GLID = POSOWorld.Account("2195" + ++_accounts, "Received not vouchered", 9);
            return po;
        }

        /// <summary>A voucher of the receipt's open lines, payable to an account of its own.</summary>
        static CoAPVoucher Voucher(int receiptID) {
            CoAPVoucher v = CoConnection.Instance.PO.CreateVoucher();
            v.Module = "P/O"; v.VoucherType = "I"; v.VendorID = POSOWorld.VendorID; v.InvoiceNumber = "INV-" + receiptID;
            v.TransDate = DateTime.Today; v.DueDate = DateTime.Today; v.DatePeriod = POSOWorld.DatePeriod; v.Period = POSOWorld.Period;
            // A fresh payable account, so the voucher's balance check starts from 0.
            v.GLID = POSOWorld.Account("2095" + ++_accounts, "Payables", 8);
            string desc = string.Empty; int termID = DG.DB.Utils.Basic.IDNull;
            // The description and terms are passed by reference and filled by the load; the tests
            // do not use them.
            v.LoadDetailsByReceiptID(receiptID, v.VoucherType, ref desc, ref termID);
            return v;
        }

        [Fact]
        public void QuoteBecomesPurchaseOrder() {
            POSOWorld.Make();
            CoPOQuote q = CoConnection.Instance.PO.CreateQuote();
            q.VendorID = POSOWorld.VendorID; q.BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID; q.TransDate = DateTime.Today;
            CoPOQuoteDetail qd = q.CreateQuoteDetail();
            qd.ItemID = POSOWorld.ItemID; qd.Quantity = 2; qd.UM = "POEA"; qd.ConvFactor = 1; qd.Price = 7; qd.Stocked = true;
            q.Details.Add(qd);
            int quoteID = q.Save();
            // 2 units × 7 give the quote total of 14.
            Assert.Equal(14, Connection.GetSingleDBValueDouble("Total", "POQuotes", "QuoteID = " + quoteID));

            CoPOOrder po = CoConnection.Instance.PO.CreateOrder();
            // Converting the quote places its quantity into the given warehouse and bin, which the
            // bin row check then confirms.
            po.LoadFromQuote(quoteID, POSOWorld.WarehouseID, POSOWorld.BinID);
            int poID = po.Save();
            Assert.Equal(2, Connection.GetSingleDBValueDouble("Quantity", "POOrderDetailBins", "POID = " + poID + " AND BinID = " + POSOWorld.BinID));
        }

        [Fact]
        public void QuoteSavedAgainKeepsItsReplyDate() {
            POSOWorld.Make();
            CoPOQuote q = CoConnection.Instance.PO.CreateQuote();
            q.VendorID = POSOWorld.VendorID; q.BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID; q.TransDate = DateTime.Today;
            q.ReplyDate = DateTime.Today.AddDays(3);
            int quoteID = q.Save();
            CoPOQuote loaded = CoConnection.Instance.PO.CreateQuote();
            // Loading and saving again with no changes must leave the stored reply date as set,
            // three days ahead.
            loaded.Load(quoteID);
            loaded.Save();
            Assert.Equal(DateTime.Today.AddDays(3), Connection.GetSingleDBValueNZDateTime("ReplyDate", "POQuotes", "QuoteID = " + quoteID));
        }

        /// <summary>Buys and receives qty of the world's item into its bin.</summary>
        internal static int Stock(double qty) {
            POSOWorld.Make();
            return Receive(NewOrder(qty));
        }

        /// <summary>Buys and receives one unit of the serialized item under the serial number.</summary>
        internal static void StockSerial(string serial) {
            POSOWorld.Make();
            CoPOReceipt r = CoConnection.Instance.PO.CreateReceipt();
            // One unit of the serialized item; the serial number is put on the receipt line before
            // Save.
            r.LoadFromPO(NewOrder(1, null, POSOWorld.SerialItemID), CoConstPurchases.BASETYPEID_PO, CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT);
            r.TransDate = DateTime.Today; r.DatePeriod = POSOWorld.DatePeriod; r.Period = POSOWorld.Period;
            r.Details[0].SerialNumber = serial;
            r.Save();
        }

        /// <summary>Receives the order's open lines, or only qty of its one line.</summary>
        static int Receive(int poID, double qty = 0) {
            CoPOReceipt r = CoConnection.Instance.PO.CreateReceipt();
            r.LoadFromPO(poID, CoConstPurchases.BASETYPEID_PO, CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT);
            r.TransDate = DateTime.Today; r.DatePeriod = POSOWorld.DatePeriod; r.Period = POSOWorld.Period;
            if (qty != 0) { r.Details[0].Quantity = qty; r.Details[0].Bins[0].Quantity = qty; }
            return r.Save();
        }

        [Fact]
        public void OrderLinesThatDoNotAddUpAreRejectedAndNothingIsWritten() {
            POSOWorld.Make();
            // Counts all order rows first, so that neither failed save can have written one.
            double orders = Connection.GetSingleDBValueDouble("COUNT(*)", "POOrders", "1 = 1");
            CoPOOrder po = CoConnection.Instance.PO.CreateOrder();
            po.VendorID = POSOWorld.VendorID;
            CoPOOrderDetail d = po.CreateOrderDetail();
            d.SetFromItem(POSOWorld.ItemID, POSOWorld.VendorID, true, 5, po.BranchID, POSOWorld.WarehouseID, POSOWorld.BinID);
            po.Details.Add(d);
            // Bins total 3 against a line of 5, which throws InformationalException.
            d.Bins[0].Quantity = 3;
            Assert.Throws<DG.Exceptions.InformationalException>(() => po.Save());
            d.Bins[0].Quantity = 5;
            // With the bins matched again, a received 6 on a line of 5 throws
            // ApplicationException.
            d.Received = 6;
            Assert.Throws<ApplicationException>(() => po.Save());
            Assert.Equal(orders, Connection.GetSingleDBValueDouble("COUNT(*)", "POOrders", "1 = 1"));
        }

        [Fact]
        public void ReversedReceiptTakesTheStockBackAndReopensTheLine() {
            CoPOOrder po = AccruingOrder();
            // On-hand is read before the order, so after receipt and reversal it must equal this
            // value again.
            double onHand = Connection.GetSingleDBValueNZDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID);
            int poID = NewOrder(2, po);
            int receiptID = Receive(poID);
            CoPOReceipt rev = CoConnection.Instance.PO.CreateReceipt();
            // The second argument makes a reversing receipt from the saved one. Its save undoes
            // stock, Received and the accrual, and the order's status goes back to 1.
            rev.LoadFromReceipt(receiptID, true);
            rev.TransDate = DateTime.Today; rev.DatePeriod = POSOWorld.DatePeriod; rev.Period = POSOWorld.Period;
            rev.Save();
            Assert.Equal(onHand, Connection.GetSingleDBValueDouble("OnHandQty", "ICItemWarehouses", "ItemID = " + POSOWorld.ItemID + " AND WarehouseID = " + POSOWorld.WarehouseID));
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Received", "POOrderDetails", "POID = " + poID));
            Assert.Equal(1, Connection.GetSingleDBValueInt("StatusID", "POOrders", "POID = " + poID));
            Assert.Equal(0, Balance(po.GLID));
        }

        [Fact]
        public void RevisionCarriesTheOpenRemainderToTheNextMinor() {
            POSOWorld.Make();
            int poID = NewOrder(10);
            // Receiving 4 of 10 leaves the line at detail status 2.
            Receive(poID, 4);
            Assert.Equal(2, Connection.GetSingleDBValueInt("DetailStatusID", "POOrderDetails", "POID = " + poID));
            var po = new CoPOOrder();
            po.Load(poID);
            // Save(true) saves a revision under a new ID and sets POMinor to "1" on the same
            // object. The new order carries 10 - 4 = 6, and the old line records 6 as canceled,
            // with order status 3.
            int revID = po.Save(true);
            Assert.NotEqual(poID, revID);
            Assert.Equal("1", po.POMinor);
            Assert.Equal(6, Connection.GetSingleDBValueDouble("Quantity", "POOrderDetails", "POID = " + revID));
            Assert.Equal(6, Connection.GetSingleDBValueDouble("Canceled", "POOrderDetails", "POID = " + poID));
            Assert.Equal(3, Connection.GetSingleDBValueInt("StatusID", "POOrders", "POID = " + poID));
        }

        /// <summary>
        /// Sets the vendor even on an order passed in, adds one line from the world's widget or the
        /// given item into the world's bin, and returns the ID from Save.
        /// </summary>
        static int NewOrder(double qty, CoPOOrder po = null, int itemID = 0) {
            po = po ?? CoConnection.Instance.PO.CreateOrder();
            po.VendorID = POSOWorld.VendorID;
            CoPOOrderDetail d = po.CreateOrderDetail();
            d.SetFromItem(itemID == 0 ? POSOWorld.ItemID : itemID, POSOWorld.VendorID, true, qty, po.BranchID, POSOWorld.WarehouseID, POSOWorld.BinID);
            po.Details.Add(d);
            return po.Save();
        }
    }
}
