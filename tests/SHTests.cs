/*
 * Runs xUnit facts against a live company database for the shared-services layer. Most facts cover
 * tax calculation; the rest save, load or delete terms, ship methods, agents, messages, on-hold
 * codes, change order statuses, service hours, notes, queued documents and journal attachments.
 * The tax helpers build records in order: an authority carrying a tax flag, then a tax code
 * holding that authority, then an unsaved invoice pointing at the code, with detail lines. CalcTax
 * loads the tax details onto the invoice before calling the engine. Uniq gives many records
 * time-based codes so repeated runs get new codes.
 */
using System;
using System.IO;
using DG.Common.Utils.Encryption;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using Xunit;
using Env = DG.Environment.Common;

namespace DG.EA.Tests {
    /// <summary>
    /// Sharing the "Company" collection makes xUnit run these facts one at a time against a single
    /// CompanyFixture instance.
    /// </summary>
    [Collection("Company")]
    public class SHTests {
        /// <summary>
        /// Only the change-order fact uses the fixture, to connect as another user and then log
        /// back in.
        /// </summary>
        readonly CompanyFixture fixture;
        public SHTests(CompanyFixture f) { fixture = f; }
        /// <summary>
        /// NewTaxCode attaches flag record TAXABLE_FLAG_ID to every authority, and Line sets
        /// TAXABLE_BIT as a line's default TaxFlag; the first fact shows that a line with TaxFlag 0
        /// adds no tax.
        /// </summary>
        const int TAXABLE_FLAG_ID = 2, TAXABLE_BIT = 1;

        /// <summary>A tax code holding one authority at the rate that taxes the TAXABLE flag.</summary>
        static int NewTaxCode(string sCode, double dRate, CoSHTaxAuthorityTaxFlag flag = null, int iInvoiceExceptionID = 0) {
            CoSh sh = CoConnection.Instance.SH;
            CoShTaxAuthority a = sh.CreateTaxAuthority();
            a.TaxAuthority = sCode + "-A";
            a.Description = "Authority " + sCode;
            a.Rate = dRate;
            a.Active = true;
            a.InvoiceExceptionID = iInvoiceExceptionID;
            // A caller's flag keeps its override or exception settings, but its TaxFlagID is
            // always replaced.
            flag = flag ?? new CoSHTaxAuthorityTaxFlag();
            flag.TaxFlagID = TAXABLE_FLAG_ID;
            a.Details.Add(flag);
            // The authority is saved before a tax code is created to hold it.
            a.Save();
            CoShTaxCode code = sh.CreateTaxCode();
            code.TaxCode = sCode;
            code.Description = "Code " + sCode;
            code.Active = true;
            code.Details.Add(a);
            // The ID returned by the code's Save is what Invoice stores as TaxCodeID.
            return code.Save();
        }

        static CoARInvoice Invoice(int iTaxCodeID) {
            CoARInvoice inv = CoConnection.Instance.AR.CreateInvoice();
            inv.Module = "A/R";
            inv.InvoiceType = "I";
            inv.TaxCodeID = iTaxCodeID;
            return inv;
        }

        /// <summary>
        /// Returns the added line so callers can give it its own tax code or exemption; Taxable
        /// always starts true, so an exempt line must clear it afterwards.
        /// </summary>
        static CoARInvoiceDetail Line(CoARInvoice inv, double dQuantity, currency cAmount, int iTaxFlag = TAXABLE_BIT) {
            CoARInvoiceDetail d = inv.CreateInvoiceDetail();
            d.Quantity = dQuantity;
            d.Amount = cAmount;
            d.TaxFlag = iTaxFlag;
            d.Taxable = true;
            inv.Details.Add(d);
            return d;
        }

        static decimal CalcTax(CoARInvoice inv) {
            // Details are fetched for every tax code ID the invoice reports, so a line's own code
            // is covered as well as the header's; the engine's currency result is cast to decimal
            // for exact asserts.
            inv.TaxDetails = CoConnection.Instance.SH.GetTaxDetailsForMultipleTaxCodes(inv.GetTaxCodeIDString());
            return (decimal)TaxEngine.CalcTax(inv);
        }

        /// <summary>
        /// Saves an active exception and returns its ID; the facts pass LimitType 2 with a basis
        /// range and LimitType 1 with a TaxLimit.
        /// </summary>
        static int NewException(string sCode, int iLimitType, double dLimit, double dBegin, double dEnd) =>
            new CoShTaxException {
                ExceptionCode = sCode, ExceptionDescription = sCode, LimitType = iLimitType, TaxLimit = dLimit,
                BasisRangeBegin = dBegin, BasisRangeEnd = dEnd, Active = true
            }.Save();

        [Fact]
        public void TaxOfAnInvoiceComesFromItsTaxCodesAuthorities() {
            // Worked: 100 at 7% gives 7; the 50 line has TaxFlag 0 and adds nothing.
            CoARInvoice inv = Invoice(NewTaxCode("TX1", 0.07));
            Line(inv, 1, 100);
            Line(inv, 1, 50, 0);
            Assert.Equal(7m, CalcTax(inv));
        }

        [Fact]
        public void OverrideRatesLineCodesAndExemptLines() {
            // A rate-type override multiplies the authority's rate (0.5 x 8% = 4%); a line may carry
            // its own code; an exempt line is kept untaxed under its exemption code.
            int iHalf = NewTaxCode("TX2", 0.08, new CoSHTaxAuthorityTaxFlag { OverRideRate = 0.5, RateType = (int)CoVariousLists.OverrideRateType.vlTaxRateTypeRate });
            int iFull = NewTaxCode("TX3", 0.10);
            int iExempt = new CoSHTaxExemptCode { TaxExemptCode = "RESALE", Description = "Resale" }.Save();
            CoARInvoice inv = Invoice(iHalf);
            Line(inv, 1, 100);
            Line(inv, 1, 20).TaxCodeID = iFull;
            CoARInvoiceDetail exempt = Line(inv, 1, 300);
            exempt.Taxable = false;
            exempt.TaxExemptCodeID = iExempt;
            // Worked: 100 at 4% is 4, plus 20 at the line code's 10% is 2, giving 6; the 300
            // exempt line adds nothing.
            Assert.Equal(6m, CalcTax(inv));
            CoShTaxDetail untaxed = null;
            // The loop keeps the last non-taxable detail, which the exempt line is expected to
            // produce.
            for (int i = 0; i < inv.TaxDetails.Count; i++)
                if (!inv.TaxDetails[i].Taxable) untaxed = inv.TaxDetails[i];
            Assert.Equal(iExempt, untaxed.TaxExemptCodeID);
            Assert.Equal(300m, (decimal)untaxed.NonTaxed);
            Assert.Equal(0m, (decimal)untaxed.Amount);
        }

        [Fact]
        public void TaxExceptionsLimitTheBasisAndTheInvoiceTax() {
            // Item/unit range 0-100: two units at 150 are taxed on 200. Invoice limit 5: the 7% of
            // 200 (14) is capped at 5.
            int iUnit = NewException("UNIT100", 2, 0, 0, 100);
            // The flag carries the per-unit exception; the invoice exception is not passed yet.
            CoARInvoice inv = Invoice(NewTaxCode("TX4", 0.07, new CoSHTaxAuthorityTaxFlag { ItemUnitExceptionID = iUnit }));
            Line(inv, 2, 300);
            Assert.Equal(14m, CalcTax(inv));
            // The same setup, plus INV5 passed as the authority's invoice exception, so the 14
            // from the first invoice is capped.
            inv = Invoice(NewTaxCode("TX5", 0.07, new CoSHTaxAuthorityTaxFlag { ItemUnitExceptionID = iUnit }, NewException("INV5", 1, 5, 0, 0)));
            Line(inv, 2, 300);
            Assert.Equal(5m, CalcTax(inv));
        }

        [Fact]
        public void TaxExceptionKeepsAChangedState() {
            var ex = new CoShTaxException { ExceptionCode = "STATE", ExceptionDescription = "State", State = "NY", Active = true };
            int id = ex.Save();
            // The exception is reloaded into a fresh object before the change, so the second Save
            // updates the stored row.
            ex = new CoShTaxException();
            ex.Load(id);
            ex.State = "NJ";
            ex.Save();
            // A third object reads the row back, so the assert sees what was stored.
            var loaded = new CoShTaxException();
            loaded.Load(id);
            Assert.Equal("NJ", loaded.State);
        }

        [Fact]
        public void ItemUnitTaxLimitKeepsTheSignOfACreditLine() {
            // Per-unit tax limit 100: neither line reaches it, so the credit line lowers the basis.
            int iUnit = NewException("UNITLIM", 1, 100, 0, 0);
            CoARInvoice inv = Invoice(NewTaxCode("TX7", 0.07, new CoSHTaxAuthorityTaxFlag { ItemUnitExceptionID = iUnit }));
            Line(inv, 2, 300);
            Line(inv, 2, -100);
            // Worked: the amounts 300 and −100 give a basis of 200, and 7% of that is 14.
            Assert.Equal(14m, CalcTax(inv));
        }

        [Fact]
        public void TaxCodesAreFoundByTheirState() {
            CoSh sh = CoConnection.Instance.SH;
            // A time-based state keeps earlier runs' codes out of the lookup.
            string state = Uniq("S");
            // The empty county makes a code for the whole state.
            foreach (string county in new[] { "Kings", "", "Queens" }) {
                CoShTaxCode code = sh.CreateTaxCode();
                code.TaxCode = state + county; code.Description = county; code.State = state; code.County = county; code.Active = true;
                code.Save();
            }
            // A code of the state's county or of the whole state matches; another county's does not.
            Results rs = null;
            Assert.True(sh.GetTaxCodeList(state, "Kings", "", "", false, ref rs));
            var found = new System.Collections.Generic.List<string>();
            // The result set is walked to its end and then closed.
            for (; rs.HasMoreRecords(); rs.MoveNext()) found.Add(rs.FieldValueString("TaxCode"));
            Connection.CloseResults(rs);
            // The comparison is order-sensitive: the statewide code comes back before the Kings
            // code.
            Assert.Equal(new[] { state, state + "Kings" }, found);
        }

        [Fact]
        public void WithEveryEngineDisabledTaxCannotBeCalculated() {
            CoARInvoice inv = Invoice(NewTaxCode("TX6", 0.07));
            Line(inv, 1, 100);
            inv.TaxDetails = CoConnection.Instance.SH.GetTaxDetails(inv.TaxCodeID);
            // The DGI engine is fetched before anything is disabled, so the finally block can
            // enable it again.
            ITaxEngine dgi = TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI);
            try {
                TaxEngine.DisableAllEngines();
                // ResetEngines follows each change of engine settings; AllEnginesDisabled is
                // checked after the first reset.
                TaxEngine.ResetEngines();
                Assert.True(TaxEngine.AllEnginesDisabled);
                Assert.Throws<InformationalException>(() => TaxEngine.CalcTax(inv));
            } finally {
                // Re-enabling and saving DGI in finally keeps tax calculable for later facts, even
                // when an assert fails.
                dgi.Properties.SetValue("Enabled", true);
                dgi.PropertiesSave(dgi.Properties);
                TaxEngine.ResetEngines();
            }
            Assert.True(TaxEngine.IsDGITaxEngineEnabled());
        }
            /// <summary>
            /// Suffixes the prefix with the time of day down to milliseconds.
            /// </summary>
            static string Uniq(string prefix) => prefix + DateTime.Now.ToString("HHmmssfff");

        [Fact]
        public void TermsShipMethodsAgentsAndMessagesSaveAndLoad() {
            CoSh sh = CoConnection.Instance.SH;
            CoShTerm term = sh.CreateTerm();
            // A due day of 15 with one due month.
            term.Term = Uniq("15TH"); term.DueDay = 15; term.DueMonths = 1;
            term.Save();
            var t = new CoShTerm();
            t.Load(CoShTerm.GetIDForNumber(term.Term));
            // Worked: an invoice dated the 20th falls due on the 15th of the next month.
            Assert.Equal(new DateTime(2024, 2, 15), t.GetDueDate(new DateTime(2024, 1, 20), Basic.DateNull));

            CoShShipMethod ship = sh.CreateShipMethod();
            ship.ShipMethod = Uniq("UPS"); ship.Active = true;
            // The ID returned by Save must match a lookup by the ship method's code.
            Assert.Equal(ship.Save(), CoShShipMethod.GetIDForNumber(ship.ShipMethod));

            CoShAgent agent = sh.CreateAgent();
            // The SSN text must round-trip unchanged through insert and load.
            agent.AgentNumber = Uniq("AG"); agent.LastName = "Smith"; agent.SSN = "0x313233";
            var a = new CoShAgent();
            // InsertAgent returns the new ID, which is then loaded into a separate object.
            a.Load(sh.InsertAgent(agent));
            Assert.Equal("Smith", a.LastName);
            Assert.Equal("0x313233", a.SSN);

            var m = new CoSHMessage { Name = Uniq("M"), Message = "Closed on Friday" };
            var loaded = new CoSHMessage();
            // Save returns the message's ID, which is loaded straight back.
            loaded.Load(m.Save());
            Assert.Equal("Closed on Friday", loaded.Message);
        }

        [Fact]
        public void NewSalesRepKeepsItsCostCodes() {
            // The group is saved first because the cost code refers to its ID.
            int group = new CoICOutCostGroup { OutCostGroup = Uniq("FREIGHT"), Description = "Freight", Active = true }.Save();
            int code = new CoICOutCostCode { OutCostCode = Uniq("TRUCK"), Description = "Truck", OutCostGroupID = group, Rate = 0.05, Active = true }.Save();
            CoShAgent agent = CoConnection.Instance.SH.CreateAgent();
            agent.AgentNumber = Uniq("REP"); agent.LastName = "Seller"; agent.ActiveSalesRep = true;
            // The cost code is added with a validity period before the agent's first save.
            agent.OutCostCodes.AddOutCostCode(code, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
            agent.Save();
            var loaded = new CoShAgent();
            // AgentID is read after Save, so it holds the new agent's ID.
            loaded.Load(agent.AgentID);
            Assert.Equal(1, loaded.OutCostCodes.Count);
            Assert.Equal(code, loaded.OutCostCodes[0].OutCostCodeID);
        }

        [Fact]
        public void TermDueDateRules() {
            CoSh sh = CoConnection.Instance.SH;
            // A due period wins over the day of month; a day past the month's end takes its last
            // day; a due date closer than the minimum period moves to that day a month later.
            Assert.Equal(new DateTime(2024, 3, 1), sh.TermDueDate(new DateTime(2024, 1, 31), 30, 10, 0, 0));
            // Worked: day 31 is moved to the 29th, the last day of a leap-year February.
            Assert.Equal(new DateTime(2024, 2, 29), sh.TermDueDate(new DateTime(2024, 1, 31), 0, 31, 1, 0));
            // Worked: from the 5th, day 10 is only five days away, under the minimum of 10, so the
            // due date moves to the 10th of the next month.
            Assert.Equal(new DateTime(2024, 2, 10), sh.TermDueDate(new DateTime(2024, 1, 5), 0, 10, 0, 10));
        }

        [Fact]
        public void OnlyUserOnHoldCodesCanBeDeleted() {
            CoSh sh = CoConnection.Instance.SH;
            CoShOnHoldCode code = sh.CreateOnHoldCode();
            code.OnHoldCode = Uniq("CREDIT"); code.Description = "Credit hold";
            int id = code.Save();
            Assert.True(sh.DeleteOnHoldCode(id));
            // After deletion, a lookup by code returns IDNull.
            Assert.Equal(Basic.IDNull, CoShOnHoldCode.GetIDForNumber(code.OnHoldCode));
            var system = new CoShOnHoldCode();
            // ScheduledResponseReset is an on-hold code that already exists in the company; the
            // delete must return false, and the code must still load afterwards.
            Assert.True(system.LoadByCode("ScheduledResponseReset"));
            Assert.False(sh.DeleteOnHoldCode(system.ID));
            Assert.True(system.Load(system.ID));
        }

        [Fact]
        public void ChangeOrderStatusIsDeletedOnlyWithDeleteRights() {
            // Rights to select, insert and update, but not delete.
            const int KEEP = (int)(Core.CO_RIGHTS_ENUM.CO_SELECT | Core.CO_RIGHTS_ENUM.CO_INSERT | Core.CO_RIGHTS_ENUM.CO_UPDATE);
            var status = new CoSHChangeOrderStatus { ChangeOrderStatus = Uniq("PENDING"), Description = "Pending" };
            status.Save();
            var u = new CoUser { UserID = "coclerk", UserName = "Change order clerk", Active = true, RequireStrongPassword = false };
            u.PasswordSetAndValidate("pw1");
            u.Permissions.Add(new CoPermission { SecuredObjectID = "SHChangeOrderStatuses", Rights = KEEP });
            CoLists.Co_InsertUser(u);
            try {
                // Connects as the clerk, replacing the fixture's session.
                Assert.True(fixture.Engine.OpenConnection(fixture.Server, CompanyFixture.COMPANY, "coclerk", "pw1", 0, 0, string.Empty, 0, 0));
                Assert.Throws<InsufficientRightsException>(() => status.Delete());
            } finally {
                // Logging back in as the fixture's user lets the row count and later facts run
                // with the fixture's login.
                fixture.Login();
            }
            // The row must still exist after the refused delete.
            Assert.Equal(1, Connection.GetSingleDBValueNZInt("COUNT(*)", "SHChangeOrderStatuses", "ChangeOrderStatusID = " + status.ChangeOrderStatusID));
        }

        [Fact]
        public void ServiceHoursCountOnlyOpenTime() {
            CoShServiceHours hours = CoConnection.Instance.SH.CreateServiceHours();
            hours.ServiceHourCode = Uniq("STD"); hours.Description = "Weekdays 8-17"; hours.Active = true;
            hours.RegularDays.ResetToBasic();
            CoShDay holiday = hours.Holidays.Create();
            holiday.dtDate = new DateTime(2024, 1, 15); holiday.strDescription = "Holiday";
            hours.Holidays.add(holiday);
            hours.Save();
            // WorkDateDiff and WorkDateAdd take the saved ID, so it is looked up by code.
            int id = CoShServiceHours.GetIDForNumber(hours.ServiceHourCode);
            // Friday 16:00 to Tuesday 10:00 over a weekend and the Monday holiday: 1 + 2 hours.
            double overtime = 0;
            // Worked: one hour on Friday and two on Tuesday give 180, so the result is in minutes.
            Assert.Equal(180, hours.WorkDateDiff(id, new DateTime(2024, 1, 12, 16, 0, 0), new DateTime(2024, 1, 16, 10, 0, 0), ref overtime));
            // Adding three hours from the same start must land on the same Tuesday end time.
            double add = 3;
            Assert.Equal(new DateTime(2024, 1, 16, 10, 0, 0), hours.WorkDateAdd(id, new DateTime(2024, 1, 12, 16, 0, 0), ref add));
        }

        [Fact]
        public void NotesOfAnEncryptedTypeAreStoredEncrypted() {
            var type = new CoSHNoteType { NoteType = Uniq("SECRET"), Description = "Secret", IsEncrypted = true, PermitAllUsers = true, IsSelectable = true };
            int typeID = type.Save();
            var svc = new CoShNotesSvc();
            int noteID = svc.SaveNoteWithModule(new CoShNote("Door code 1234", Basic.IDNull, typeID, false), Basic.IDNull, "ARInvoice", "ARInvoices", "InvoiceID");
            // The raw column is read back, so the assert sees the stored text rather than a
            // decrypted note.
            string stored = Connection.GetSingleDBValueString("Note", "ARInvoiceNoteDetails", "NoteID = " + noteID);
            Assert.NotEqual("Door code 1234", stored);
            // Rijndael keyed by the application user name turns the stored value back into the
            // note.
            Assert.Equal("Door code 1234", new RijndaelHelper(Env.AppUserName).Decrypt(stored));
            // A note of type DTC is stored as plain text.
            int plainID = svc.SaveNoteWithModule(new CoShNote("Call first", Basic.IDNull, (int)CoShNote.NoteType.DTC, false), Basic.IDNull, "ARInvoice", "ARInvoices", "InvoiceID");
            Assert.Equal("Call first", Connection.GetSingleDBValueString("Note", "ARInvoiceNoteDetails", "NoteID = " + plainID));
        }

        [Fact]
        public void EncryptedNoteTypeForChosenUsersSavesBeforeAnyUserIsChosen() {
            // Encrypted, not open to all users, and with no users chosen; the save must still
            // write the row.
            var type = new CoSHNoteType { NoteType = Uniq("PRIVATE"), Description = "Private", IsEncrypted = true, PermitAllUsers = false, IsSelectable = true };
            int typeID = type.Save();
            Assert.Equal(type.NoteType, Connection.GetSingleDBValueString("NoteType", "SHNoteTypes", "NoteTypeID = " + typeID));
        }

        [Fact]
        public void QueuedDocumentIsApprovedMovedToHistoryAndQueuedAgain() {
            var q = new CoSHDocumentQueuer { TypeID = 1, Reference = Uniq("INV"), DocumentID = 5, DocSendMethodID = 2, Address = "ap@example.com", CustomerID = 1, BranchID = 1 };
            int id = q.QueueDocument();
            // Approval selects rows by the given WHERE text, limited here to the new queue row.
            q.ApproveDocumentBatch("WHERE dq.DocumentQueueID = " + id, true, 1);
            Assert.True(Connection.GetSingleDBValueBool("Approved", "SHDocumentQueue", "DocumentQueueID = " + id));
            // Moving to history must delete the queue row, which the count then confirms.
            Assert.True(q.MoveToHistory(id));
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "SHDocumentQueue", "DocumentQueueID = " + id));
            // The history row is found by its Reference, which Uniq makes distinct.
            int historyID = Connection.GetSingleDBValueNZInt("DocumentQueueHistoryID", "SHDocumentQueueHistory", "Reference = " + Basic.SQLQuotedString(q.Reference));
            new CoSHDocumentQueuer().ReQueueFromHistory(historyID);
            // Requeueing must create an approved queue row with the original send address.
            Assert.Equal("ap@example.com", Connection.GetSingleDBValueString("Address", "SHDocumentQueue", "Approved = 1 AND Reference = " + Basic.SQLQuotedString(q.Reference)));
        }

        [Fact]
        public void AttachmentKeptInTheDatabaseLoadsBackWithItsJournal() {
            CoGL gl = CoConnection.Instance.GL;
            CoGLAccount acct = gl.CreateAccount();
            acct.AccountNumber = Uniq("SH"); acct.AccountName = "Attachments"; acct.AccountTypeID = 1;
            int glID = gl.InsertAccount(acct);
            CoGLJournal j = gl.CreateJournal();
            CoGLPeriod p = gl.GetPostPeriod();
            // The period values come from GetPostPeriod, so the journal posts into the current
            // posting period.
            j.TransDate = DateTime.Today; j.DatePeriod = gl.MakeDatePeriod(p, j.TransDate); j.Period = gl.MakePostPeriod(p, j.DatePeriod); j.Description = "With attachment";
            // Equal and opposite amounts keep the journal balanced.
            foreach (double amount in new[] { 5.0, -5.0 }) {
                CoGLJournalDetail d = j.CreateJournalDetail();
                d.GLID = glID; d.Description = "Line"; d.Amount = (currency)amount; d.BalanceSheetGroupID = gl.BalanceSheetGroups.MainBalanceSheetGroupID;
                j.Details.Add(d);
            }
            int journalID = gl.PostJournal(j);
            // DBFilesMaxSize is set before the file is attached.
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "DBFilesMaxSize", 1);
            string path = Path.Combine(Path.GetTempPath(), Uniq("receipt") + ".txt");
            File.WriteAllText(path, "paid in cash");

            var journal = new CoGLJournal();
            journal.Load(false, journalID);
            CoSHDBFiles files = journal.DBFiles(true);
            // InitFiles is called before the file is added, on each freshly loaded journal.
            files.InitFiles();
            bool bValidSize = false;
            files.Add(files.CreateFileObject(path, ref bValidSize));
            // ParentBasedStore saves the attached file for the journal.
            files.ParentBasedStore();

            // A newly loaded journal makes the asserts read the stored attachment rather than the
            // in-memory one.
            journal = new CoGLJournal();
            journal.Load(false, journalID);
            files = journal.DBFiles(true);
            files.InitFiles();
            Assert.Equal(1, files.Count);
            Assert.Equal(Path.GetFileName(path), files.Item(0).DisplayName);
            // File.WriteAllText wrote UTF-8, so decoding the stored bytes as UTF-8 must give back
            // the text.
            Assert.Equal("paid in cash", System.Text.Encoding.UTF8.GetString(files.Item(0).GetDBFile()));
        }
    }
}
