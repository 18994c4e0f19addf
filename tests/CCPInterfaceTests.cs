/*
 * Drives the CCPInterface card processor against a local gateway process on a free loopback port.
 * The tests cover vaulting, reading, updating and deleting cards, sales, authorizations, voids,
 * credits, level 3 line items, bank accounts and the settings dialog. SageGatewayFixture starts
 * the process once for the test class. The test class constructor runs before every test and
 * rewrites the company's Sage URLs and merchant settings, so a test that changes them does not
 * affect the next. Most tests vault a card with VaultCard, wrap the token in a CoARChargeAccount,
 * call ProcessCharge with a one-letter type, and assert on ResultDescription and
 * TransactionNumber.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CCPInterface;
using DG.DB;
using DG.EA.BL;
using Xunit;
using Core = DG.DB.Utils.Core;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    /// <summary>
    /// The Sage gateway stand-in on a free port of 127.0.0.1, the company's vault set to Sage
    /// (registry CCVaultID 6) and its Sage settings pointing at the stand-in.
    /// </summary>
    public class SageGatewayFixture : IDisposable {
        public const string MERCHANT_ID = "100000000001", MERCHANT_KEY = "TESTKEY";
        /// <summary>
        /// Base address ending in a slash; SaveSettings builds every settings URL by appending a
        /// path to it.
        /// </summary>
        public readonly string Url;
        /// <summary>
        /// The gateway process, killed in Dispose if it is still running.
        /// </summary>
        private readonly Process _gateway;

        public SageGatewayFixture() {
            // Binding to port 0 makes the OS pick a free port. The listener is stopped right away
            // so the gateway process can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SageGatewayStandIn.exe");
            // Runs the gateway executable from the test output folder under mono, passing the base
            // URL as its only argument. Standard output is redirected so the constructor can wait
            // on it.
            _gateway = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Url) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the process prints its first line, so no test sends a request before
            // the gateway is listening.
            _gateway.StandardOutput.ReadLine(); // "listening on ..."
        }

        /// <summary>Stores the settings as the settings dialog does, for the logged-in company.</summary>
        public void SaveSettings(string bankcardRoot = "bankcard/v1/charges{0}") {
            string company = DG.Environment.Common.Company;
            foreach (var s in new[] {
                    ("SageVaultURL", Url + "web_services/wsVault/wsVault.asmx"), ("SageCCVaultTransURL", Url + "web_services/wsVault/wsVaultBankcard.asmx"),
                    ("SageACHVaultTransURL", Url + "web_services/wsVault/wsVaultVirtualCheck.asmx"), ("SageTransURL", Url + "web_services/vterm_extensions/transaction_processing.asmx"),
                    ("SageReportingURL", Url + "web_services/vterm_extensions/reporting.asmx"), ("SageHostedPaymentsURL", Url + "VirtualPaymentTerminal/frmPayment.aspx"),
                    ("SageBankcardRootURL", Url + bankcardRoot), ("SageMerchantID", MERCHANT_ID), ("SageMerchantKey", MERCHANT_KEY) }) {
                SQLString sql = new SQLString();
                // Deleting before inserting replaces the value, so repeated calls leave one row
                // per setting name. Each name is prefixed with the company and an underscore: for
                // company C the key is stored as C_SageMerchantKey.
                sql.Append("DELETE FROM CoSystem..CoCompanyRegValues WHERE CompanyID = [@CompanyID] AND [Name] = [@Name]\r\n" +
                           "INSERT INTO CoSystem..CoCompanyRegValues (CompanyID, [Name], [Value]) VALUES ([@CompanyID], [@Name], [@Value])");
                sql.addString("@CompanyID", company);
                sql.addString("@Name", company + "_" + s.Item1);
                sql.addString("@Value", s.Item2);
                Connection.ExecuteSQLString(sql);
            }
            // Selects Sage as the vault in the registry, then clears the client registry cache so
            // later reads of ClientRegistry can see the new vault id.
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.ARRegKey, "CCVaultID", (int)Processor.enmVaultSystems.Sage);
            CoDBUtilities.ClientRegistry.ClearCache();
        }

        public void Dispose() {
            if (!_gateway.HasExited) _gateway.Kill();
        }
    }

    [Collection("Company")]
    public class CCPInterfaceTests : IClassFixture<SageGatewayFixture> {
        private readonly SageGatewayFixture _gw;

        /// <summary>
        /// xUnit creates the class for each test, so the default settings are saved again before
        /// every test.
        /// </summary>
        public CCPInterfaceTests(SageGatewayFixture gw) {
            _gw = gw;
            gw.SaveSettings();
        }

        /// <summary>
        /// Uses the vault id stored in the registry, which SaveSettings sets to Sage, and the
        /// logged-in company.
        /// </summary>
        private static Processor NewProcessor() => new Processor((Processor.enmVaultSystems)CoDBUtilities.ClientRegistry.CCVaultID, DG.Environment.Common.Company);

        /// <summary>Vaults a card as the entry screen does and returns its token.</summary>
        private static string VaultCard(string number, DateTime expires) {
            Processor p = NewProcessor();
            p.oCC.ExpDate = expires;
            // Vaulting must succeed, and the masked number is twelve X's plus the last four
            // characters. For "4111 1111 1111 1111" that is XXXXXXXXXXXX1111, even with the
            // spaces.
            Assert.True(p.Vault.InitialDataTransfer(number), p.oCC.ResultMessage);
            Assert.Equal("XXXXXXXXXXXX" + number.Substring(number.Length - 4), p.oCC.MaskedCardNumber);
            return p.oCC.PaymentAccountID;
        }

        /// <summary>
        /// TransactionNumber starts with empty TID and VAN elements. The tests expect a successful
        /// charge to fill VAN.
        /// </summary>
        private static CoARChargeAccount ChargeAccount(string token) =>
            new CoARChargeAccount { NameOnAccount = "Pat Q Doe", PaymentAccountID = token, ChargeAccountTypeID = (int)CCPInterface.Globals.ChargeAccountTypeE.Visa, TransactionNumber = "<TID></TID><VAN></VAN>" };

        [Fact]
        public void HostChargesAVaultedCardAndVoidsTheCharge() {
            CoARChargeAccount ca = ChargeAccount(VaultCard("4111 1111 1111 1111", DateTime.Today.AddYears(2)));
            Assert.True(ca.ProcessCharge(25.5, "S", "C100 - Customer"), ca.ResultDescription);
            string sale = ca.TransactionNumber;
            Assert.Matches("^<TID></TID><VAN>.+</VAN>$", sale);

            // Still in the open batch: the reversal voids it.
            Assert.True(ca.ProcessCharge(25.5, "V"), ca.ResultDescription);
            Assert.Contains("VOIDED", ca.ResultDescription);
            // A successful void replaces the sale's transaction number.
            Assert.NotEqual(sale, ca.TransactionNumber);
        }

        [Fact]
        public void HostCreatesTheConfigureObjectFromTheRowsOfVault6() {
            CoARCCVault v = CoDBUtilities.ClientRegistry.CCVault;
            // Resolves the processor type the way a host does, from the vault's create string and
            // assembly file name. It is built through reflection with the same constructor
            // arguments NewProcessor uses.
            Type t = Type.GetType(v.GetConfigureCreateObjectString + ", " + v.CCVaultFileName);
            Processor p = (Processor)Activator.CreateInstance(t, (Processor.enmVaultSystems)v.CCVaultID, DG.Environment.Common.Company);
            p.oCC.ExpDate = DateTime.Today.AddYears(1);
            Assert.True(p.Vault.InitialDataTransfer("4111111111111111"), p.oCC.ResultMessage);
            CoARMerchantService ms = new CoARMerchantService();
            ms.Load(v.CCVaultID);
            // The merchant service loaded for the same vault id must report the same create
            // string.
            Assert.Equal(v.GetConfigureCreateObjectString, ms.GetProcessCreateObjectString());
        }

        [Fact]
        public void VoidOfACompletedAuthorizationVoidsTheSale() {
            CoARChargeAccount ca = ChargeAccount(VaultCard("4111111111111111", DateTime.Today.AddYears(1)));
            // Authorizes 50. Clearing the token below makes the sale of 45 complete this
            // authorization.
            Assert.True(ca.ProcessCharge(50, "A"), ca.ResultDescription);
            string auth = ca.TransactionNumber;
            ca.PaymentAccountID = ""; // the sale completes the authorization
            Assert.True(ca.ProcessCharge(45, "S"), ca.ResultDescription);
            string sale = ca.TransactionNumber;
            Assert.NotEqual(auth, sale);
            Assert.True(ca.ProcessCharge(45, "V"), ca.ResultDescription);
            // Restores the sale's number, which the void replaced, so the credit targets the
            // voided sale.
            ca.TransactionNumber = sale;
            Assert.False(ca.ProcessCharge(45, "C")); // voided: nothing is left to credit
            Assert.Equal("NO SUCH SALE", ca.ResultDescription);
        }

        [Fact]
        public void WrongBankcardRootUrlIsNotAnApproval() {
            // The root path differs from the default by one letter, so the charge reaches no route
            // and is not approved. The next test's constructor restores the default.
            _gw.SaveSettings("bankcard/v1/charge{0}");
            CoARChargeAccount ca = ChargeAccount(VaultCard("4111111111111111", DateTime.Today.AddYears(1)));
            Assert.False(ca.ProcessCharge(10, "S"));
            Assert.Contains("NOT FOUND", ca.ResultDescription);
        }

        [Fact]
        public void ReadCardShowsItsMaskedNumberAndExpiry() {
            Processor p = NewProcessor();
            p.oCC.PaymentAccountID = VaultCard("5555555555554444", new DateTime(2031, 7, 1));
            Assert.True(p.Vault.GetCardData(), p.oCC.ResultMessage);
            // Reading a vaulted card returns only the last four digits, unlike vaulting, which
            // returns the X-padded form. The expiry date round-trips unchanged.
            Assert.Equal("4444", p.oCC.MaskedCardNumber);
            Assert.Equal(new DateTime(2031, 7, 1), p.oCC.ExpDate);
        }

        [Fact]
        public void SettledSaleIsCreditedBackOnlyUpToItsAmount() {
            CoARChargeAccount ca = ChargeAccount(VaultCard("5555555555554444", DateTime.Today.AddYears(1)));
            Assert.True(ca.ProcessCharge(40, "S"), ca.ResultDescription);
            string sale = ca.TransactionNumber;
            // Posting to the gateway's settle path closes the open batch, so the sale must now be
            // credited instead of voided.
            new WebClient().UploadString(_gw.Url + "settle", "");

            Processor p = NewProcessor();
            p.oCC.TransactionNumber = sale;
            p.oCC.Amount = 30;
            Assert.True(p.Vault.CreditCardByTransactionID(), p.oCC.ResultMessage);
            // Set again so the second credit targets the same sale. A credit of 30 then 15 totals
            // 45, which exceeds the 40 sale, so the second credit is refused.
            p.oCC.TransactionNumber = sale;
            p.oCC.Amount = 15;
            Assert.False(p.Vault.CreditCardByTransactionID());
            Assert.Contains("EXCEEDS", p.oCC.ResultMessage);
        }

        [Fact]
        public void ExpiredCardIsDeclinedAndBadNumberIsNotVaulted() {
            // A card with a past expiry still vaults, since VaultCard asserts success, but the
            // sale is declined.
            CoARChargeAccount ca = ChargeAccount(VaultCard("4012888888881881", new DateTime(2001, 1, 1)));
            Assert.False(ca.ProcessCharge(10, "S"));
            Assert.Contains("CARD EXPIRED", ca.ResultDescription);

            Processor p = NewProcessor();
            p.oCC.ExpDate = DateTime.Today.AddYears(1);
            // This number fails to vault and leaves PaymentAccountID empty.
            Assert.False(p.Vault.InitialDataTransfer("4111111111111112"));
            Assert.Equal("", p.oCC.PaymentAccountID);
        }

        [Fact]
        public void AuthorizationIsCompletedOnceByPriorAuthSale() {
            Processor auth = NewProcessor();
            auth.oCC.TransType = enmTransType.Auth;
            auth.oCC.PaymentAccountID = VaultCard("4111111111111111", DateTime.Today.AddYears(1));
            auth.oCC.Amount = 50;
            Assert.True(auth.ProcessCard(), auth.oCC.ResultMessage);

            Processor sale = NewProcessor();
            sale.oCC.TransType = enmTransType.Sale;
            // The sale reuses the authorization's transaction and authorization numbers and
            // completes it for 45 of the 50. Running the same sale a second time fails.
            sale.oCC.TransactionNumber = auth.oCC.TransactionNumber;
            sale.oCC.AuthorizationNumber = auth.oCC.AuthorizationNumber;
            sale.oCC.Amount = 45;
            Assert.True(sale.ProcessCard(), sale.oCC.ResultMessage);
            Assert.False(sale.ProcessCard());
        }

        [Fact]
        public void Level3SaleSendsItsLineItemsCleanedOfInvalidCharacters() {
            CoARChargeAccount visa = ChargeAccount(VaultCard("4111111111111111", DateTime.Today.AddYears(1)));
            visa.IsLevel3Eligible = true;
            // Line totals 20 + 5 match the sale of 25. The line with a blank description is still
            // counted among the two accepted.
            visa.Level3LineItemsVisa = new Level3LineItemsVisa { Visa = new List<Visa> {
                new Visa { ItemDescription = "Toner <black> \"XL\" 50%", ProductCode = "TN-450#/B", Quantity = 2, UnitCost = 10, LineItemTotal = 20 },
                new Visa { ItemDescription = " ", ProductCode = "", Quantity = 1, UnitCost = 5, LineItemTotal = 5 } } };
            Assert.True(visa.ProcessCharge(25, "S"), visa.ResultDescription);
            Assert.EndsWith("2 LINE ITEMS ACCEPTED", visa.ResultDescription);

            CoARChargeAccount mc = ChargeAccount(VaultCard("5555555555554444", DateTime.Today.AddYears(1)));
            mc.ChargeAccountTypeID = (int)CCPInterface.Globals.ChargeAccountTypeE.MasterCard;
            mc.IsLevel3Eligible = true;
            mc.Level3LineItemsMC = new Level3LineItemsMC { MasterCard = new List<MasterCard> {
                new MasterCard { ItemDescription = "Drum unit {DR-420}", ProductCode = "DR_420", Quantity = 1, UnitCost = 60, ExtendedItemAmount = 60 } } };
            Assert.True(mc.ProcessCharge(60, "S"), mc.ResultDescription);
            Assert.EndsWith("1 LINE ITEMS ACCEPTED", mc.ResultDescription);
            // The line items were posted for the sale: the reversal still finds the sale.
            Assert.True(mc.ProcessCharge(60, "V"), mc.ResultDescription);
        }

        [Fact]
        public void ChargingAgainReplacesTheEarlierChargeAndARefundGoesToTheVaultedCard() {
            CoARChargeAccount ca = ChargeAccount(VaultCard("4111111111111111", DateTime.Today.AddYears(1)));
            Assert.True(ca.ProcessCharge(30, "S"), ca.ResultDescription);
            string first = ca.TransactionNumber;
            // A second sale on the same charge account replaces the first, giving a new
            // transaction number.
            Assert.True(ca.ProcessCharge(35, "S"), ca.ResultDescription);
            Assert.NotEqual(first, ca.TransactionNumber);
            // The first charge was deleted at the gateway before the second: nothing is left to reverse.
            ca.TransactionNumber = first;
            Assert.False(ca.ProcessCharge(30, "V"));
            Assert.Equal("NO SUCH SALE", ca.ResultDescription);

            // A credit of 10 to the vaulted card succeeds and gets its own filled VAN.
            Assert.True(ca.ProcessCharge(10, "C"), ca.ResultDescription);
            Assert.Matches("^<TID></TID><VAN>.+</VAN>$", ca.TransactionNumber);
        }

        [Fact]
        public void VaultedBankAccountIsChargedVoidedAndCredited() {
            // EnterCard shows a modal bank account dialog. A Windows Forms timer ticks on the
            // dialog's message loop every 300 ms. The tick fills the first two text boxes of the
            // dialog's first control, clicks the accept button, and stops the timer once a form is
            // found.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) => { // the bank account dialog
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (f == null) return;
                timer.Stop();
                TextBox[] boxes = f.Controls[0].Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = "021000021";
                boxes[1].Text = "123456789";
                ((Button)f.AcceptButton).PerformClick();
            };
            timer.Start();
            Processor p = NewProcessor();
            p.oCC.IsACHType = true;
            Assert.True(p.Vault.EnterCard(), p.oCC.ResultMessage);
            // The masked number ends with the last four digits of the account number typed into
            // the dialog.
            Assert.Equal("XXXXXXXXXXXX6789", p.oCC.MaskedCardNumber);
            CoARChargeAccount ca = ChargeAccount(p.oCC.PaymentAccountID);
            ca.ChargeAccountTypeID = p.oCC.ChargeAccountTypeID;
            Assert.True(ca.ProcessCharge(120, "S"), ca.ResultDescription);
            Assert.True(ca.ProcessCharge(120, "V"), ca.ResultDescription);
            Assert.Contains("VOIDED", ca.ResultDescription);
            Assert.True(ca.ProcessCharge(20, "C"), ca.ResultDescription);
            // Sale, void and credit succeed on the bank account, but an authorization is refused.
            Assert.False(ca.ProcessCharge(20, "A"));
        }

        [Fact]
        public void ChargeAccountPaysAReceiptAndVoidingTheReceiptReversesTheCharge() {
            CoAR ar = CoConnection.Instance.AR;
            CoARCustomer c = ar.CreateCustomer();
            c.CustomerNumber = "CCP100";
            c.CustomerName = "Card Customer";
            c.BranchID = Connection.GetSingleDBValueInt("BranchID", "GLBranches", "MainBranch = 1");
            c.Active = true;
            ar.UpdateCustomer(c.CustomerID, c);
            // Saves a charge account for a new customer with a freshly vaulted token. The account
            // is then reloaded from the database and used to pay the receipt.
            CoARChargeAccount saved = c.ChargeAccounts.Create(CoARChargeAccount.enumChargeAccountDestType.cadtARCustomer);
            saved.CustomerID = c.CustomerID;
            saved.NameOnAccount = "Card Customer";
            saved.ChargeAccountTypeID = (int)CCPInterface.Globals.ChargeAccountTypeE.Visa;
            saved.PaymentAccountID = VaultCard("4111111111111111", DateTime.Today.AddYears(1));
            saved.ExpDate = DateTime.Today.AddYears(2);
            saved.AccountNumber = "XXXXXXXXXXXX1111";
            saved.ChargeAccountInfo = "Visa 1111";
            saved.SaveChargeAccount();

            CoARChargeAccounts accounts = new CoARChargeAccounts();
            accounts.Load(c.CustomerID);
            CoARReceipt r = ar.CreateReceipt();
            r.ReceiptType = "R";
            r.ReceiptNumber = "(Next)";
            r.CustomerID = c.CustomerID;
            r.TransDate = DateTime.Today;
            // Both periods come from MakeDatePeriod on the AR post period and today.
            r.DatePeriod = r.Period = CoConnection.Instance.GL.MakeDatePeriod(ar.GetPostPeriod(), r.TransDate);
            r.Method = "Credit Card";
            r.GLID = Account("1000", 1);
            r.UnappliedGLID = Account("2100", 9);
            r.Amount = 75;
            r.BranchID = c.BranchID;
            r.ChargeAccount = accounts[0];
            r.ChargeAccountInfo = r.ChargeAccount.ChargeAccountInfo;
            // Resets the loaded account's transaction number to the empty template before
            // charging.
            r.ChargeAccount.TransactionNumber = "<TID></TID><VAN></VAN>";
            Assert.True(r.ChargeAccount.ProcessCharge(r.Amount, "S", "CCP100 - Card Customer"), r.ChargeAccount.ResultDescription);
            // The charge runs before the receipt is posted, and its transaction number is kept as
            // the receipt's EFT reference.
            r.EFTReference = r.ChargeAccount.TransactionNumber;
            int id = ar.PostReceipt(r);

            CoARChargeAccount kept = new CoARChargeAccount();
            // The charge account stored with the posted receipt must carry the same token and the
            // charge's transaction number.
            kept.LoadByTransaction(id, CoARChargeAccount.enumChargeAccountDestType.cadtARReceiptTransaction);
            Assert.Equal(saved.PaymentAccountID, kept.PaymentAccountID);
            Assert.Equal(r.EFTReference, kept.TransactionNumber);

            ar.VoidReceipt(id, 0, true, DateTime.Today);
            // Voiding the receipt writes a reversal row (SubType 'Rev') whose EFT reference holds
            // a new, filled transaction number.
            string voidRef = Connection.GetSingleDBValueString("EFTReference", "ARReceipts", "SubType = 'Rev' AND CustomerID = " + c.CustomerID);
            Assert.Matches("^<TID></TID><VAN>.+</VAN>$", voidRef);
            Assert.NotEqual(r.EFTReference, voidRef);
            // The sale is voided at the gateway: voiding the receipt's charge again is refused.
            Assert.False(kept.ProcessCharge(75, "V"));
        }

        [Fact]
        public void VaultedCardIsReadUpdatedAndDeleted() {
            Processor p = NewProcessor();
            p.oCC.PaymentAccountID = VaultCard("4111111111111111", DateTime.Today.AddYears(1));
            // Updates the vaulted expiry to three years out and reads it back. The first delete
            // succeeds, while a second delete and a later read both fail.
            p.oCC.ExpDate = DateTime.Today.AddYears(3);
            Assert.True(p.UpdateCardData(), p.oCC.ResultMessage);
            Assert.True(p.Vault.GetCardData(), p.oCC.ResultMessage);
            Assert.True(p.DeleteCard());
            Assert.False(p.DeleteCard());
            Assert.False(p.Vault.GetCardData());
        }

        [Fact]
        public void WithoutSettingsNothingReachesTheGateway() {
            // A company with no saved Sage settings fails ProcessCard with the missing-settings
            // message.
            Processor p = new Processor(Processor.enmVaultSystems.Sage, "NOSUCHCO");
            p.oCC.TransType = enmTransType.Sale;
            p.oCC.PaymentAccountID = "token";
            Assert.False(p.ProcessCard());
            Assert.Equal("Settings are missing for the Sage vault.", p.oCC.ResultMessage);
        }

        [Fact]
        public void SettingsDialogKeepsRequiredFieldsAndSavesWhatIsConfirmed() {
            var timer = new Timer { Interval = 500 };
            bool sawMessage = false;
            // The first tick finds the settings dialog, empties the merchant key and clicks OK.
            // Any other open form is then taken as the message for the empty field and closed. On
            // the next tick the dialog is still open, so the key is set to NEWKEY, the timer stops
            // and OK is clicked again.
            timer.Tick += (s, e) => {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (f == null) return;
                if (!(f is SageSettings)) { sawMessage = true; f.Close(); return; }
                Control key = f.Controls.Find("txtMerchantKey", true)[0];
                if (!sawMessage) key.Text = ""; // a required field left empty keeps the dialog open
                else { key.Text = "NEWKEY"; timer.Stop(); }
                Button ok = (Button)f.Controls.Find("cmdOK", true)[0];
                f.BeginInvoke((Action)ok.PerformClick); // after this tick, so the timer ticks on while a message box is up
            };
            timer.Start();
            // ShowSettings returns true only after the confirmed save. The stored merchant key
            // must then be the one typed on the second try.
            Assert.True(NewProcessor().ShowSettings());
            Assert.True(sawMessage);
            Assert.Equal("NEWKEY", Connection.GetSingleDBValueString("[Value]", "CoSystem..CoCompanyRegValues",
                "[Name] = '" + DG.Environment.Common.Company + "_SageMerchantKey'"));
        }
    }
}
