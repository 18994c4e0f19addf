/*
 * Represents one lease row from SCContractLeases tied to a service contract, together with its
 * lease detail lines, its amortization schedule and its attached database files. Load fills the
 * fields either straight from the lease ID or through the contract that points at the lease, and
 * it marks the lease Locked once any amortization row has been invoiced or receipted. Save writes
 * the row inside a transaction, draws a fresh lease number for a new lease, saves the lazily
 * loaded Details and rebuilds the amortization table when State is 3. Delete removes the lease and
 * its links, and SetToCopyMode readies it to be saved as a new lease.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.Environment;
    using DG.Exceptions;
    using DG.Utils;

    [ProgId("CoSCContractLease_NET.CoSCContractLease")]
    public class CoSCContractLease : CoObject
    {
        private currency _curDepositAmount = (currency) 0;
        private currency _curDepositReturned = (currency) 0;
        private currency _curFinancedAmount = (currency) 0;
        private currency _curInventory = (currency) 0;
        private currency _curPayoffBeforeDeposit = (currency) 0;
        private currency _curPaymentAmount = (currency) 0;
        private currency _curPurchases = (currency) 0;
        private System.DateTime _dtGLAdjustmentsCompletedDate = DG.DB.Utils.Basic.DateNull;
        private System.DateTime _dtStartDate = DG.DB.Utils.Basic.DateNull;
        private System.DateTime _dtTerminationDate = DG.DB.Utils.Basic.DateNull;
        private bool _bActive;
        private bool _bHasDBFiles;
        /// <summary>
        /// Set to true when LeaseAmortIsBilled finds billed amortization rows, or after SetLock; it
        /// stops Delete and limits which columns Save writes.
        /// </summary>
        private bool _bLocked;
        private const string ME_NAME = "CoSCContractLease";
        private int _lBillingCycleID;
        private int _lBuyoutLeaseID;
        private int _lCustomerID;
        /// <summary>
        /// Header of the attached files; InitData sets it to 1, and get_HasDBFiles compares against
        /// that value when init is not allowed.
        /// </summary>
        private int _lDBFileHeaderID;
        /// <summary>
        /// Set by Load and used as the filter when Details is first built.
        /// </summary>
        private int _lEquipmentID;
        private int _lGLAccountID;
        private int _lGLDepartmentID;
        private int _lLeaseCodeID;
        private int _lLeaseCompanyID;
        private int _lLeaseID;
        private int _lNoteFlag;
        private int _lNoteID;
        /// <summary>
        /// Set only through State and never loaded; Save builds the amortization schedule when it
        /// equals 3.
        /// </summary>
        private int _lState;
        private int _lTaxFlag;
        private int _lTaxFlagID = 1;
        private int _lTerm;
        private int _lTerminationCodeID;
        private CoSCContractLeaseDetails _oDetails;
        private CoSHDBFiles _oDBFiles;
        private string _sLeaseCode = string.Empty;
        private string _sLeaseCodeDescription = string.Empty;
        private string _strLeaseNumber = string.Empty;
        private string _strNotes = string.Empty;
        private float _sgInterestRate;

        public CoSCContractLease()
        {
            this.InitData();
        }

        /// <summary>
        /// Has three cases. When init is allowed and no files object exists yet, DBFiles creates
        /// one and the result becomes true. Once the files object exists, the result is true. When
        /// init is not allowed and nothing has been built, the stored header ID decides, so a lease
        /// whose header is still the InitData value of 1 reports false.
        /// </summary>
        public bool get_HasDBFiles(bool bEnableInit)
        {
            bool flag = false;
            if (!this._bHasDBFiles & bEnableInit)
            {
                this.DBFiles(bEnableInit);
                flag = this._bHasDBFiles;
            }
            else if (this._bHasDBFiles)
            {
                flag = this._bHasDBFiles;
            }
            else if (!bEnableInit)
            {
                flag = this._lDBFileHeaderID != 1;
            }
            return flag;
        }

        public bool get_HasDBFiles() =>
            this.get_HasDBFiles(true);

        /// <summary>
        /// Creates the files object on the first call when bEnableInit is true and caches it; with
        /// false and nothing cached, it returns null.
        /// </summary>
        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            if ((this._oDBFiles == null) & bEnableInit)
            {
                this._oDBFiles = new CoSHDBFiles();
                this._oDBFiles.InitData(12, this, this._lDBFileHeaderID);
                this._bHasDBFiles = true;
            }
            return this._oDBFiles;
        }

        public CoSHDBFiles DBFiles() =>
            this.DBFiles(true);

        /// <summary>
        /// Returns false without touching the database when the lease can't be loaded or is Locked.
        /// Otherwise, in one transaction, it drops the amortization table, unlinks the contract and
        /// its details when a positive contract ID is given, clears the lease from equipment,
        /// deletes the detail rows and then the lease row, and finally resets this object's fields.
        /// </summary>
        public bool Delete(int lContractID, int lLeaseID)
        {
            bool flag = false;
            CoSHAmortization amortization = null;
            bool cancel = false;
            try
            {
                string sSQL = string.Empty;
                // Loading first also recomputes Locked, so the lock check reflects the billed
                // amortization currently in the database.
                if ((this.Load(lContractID, lLeaseID) && !this.Locked))
                {
                    Connection.BeginTrans(ME_NAME, ref cancel);
                    if (lContractID > 0)
                    {
                        amortization = new CoSHAmortization();
                        amortization.SetMode(1);
                        amortization.DeleteTable(this.LeaseID);
                        // The contract loses its lease link and goes back to extended type 1, and
                        // none of its details keep using the contract lease.
                        sSQL = "UPDATE SCContracts SET ContractLeaseID=NULL, ExtendedTypeID = 1, UseLeaseOnAllEquipment = 0 WHERE ContractID = " + lContractID.ToString() + "\r\n";
                        sSQL = sSQL + "UPDATE SCContractDetails SET UseContractLease = 0 WHERE ContractID = " + lContractID.ToString() + "\r\n";
                        Connection.Execute(sSQL);
                    }
                    // Equipment links and detail rows are handled before the SCContractLeases row
                    // they refer to.
                    sSQL = "UPDATE SCEquipments SET LeaseID = NULL WHERE LeaseID = " + lLeaseID.ToString() + "\r\n";
                    sSQL = sSQL + "DELETE FROM SCContractLeaseDetails WHERE ContractLeaseID = " + lLeaseID.ToString() + "\r\n";
                    sSQL = sSQL + "DELETE SCContractLeases WHERE ContractLeaseID = " + lLeaseID.ToString();
                    Connection.Execute(sSQL);
                    this.InitData();
                    Connection.CommitTrans(ME_NAME, ref cancel);
                    flag = true;
                }
            }
            finally
            {
                // Rolls back whenever the cancel flag, which BeginTrans and CommitTrans update by
                // reference, is left set.
                if (cancel)
                {
                    Connection.RollbackTrans(ME_NAME, cancel);
                }
                amortization = null;
            }
            return flag;
        }

        ~CoSCContractLease()
        {
            this._oDetails = null;
        }

        /// <summary>
        /// Looks up the lease ID for an exact lease number through a parameterised query and
        /// returns IDNull when no row matches; the finally block closes the results on both paths.
        /// </summary>
        public static int GetIDForNumber(string sLeaseNumber)
        {
            DG.DB.Results oRes = null;
            try
            {
                SQLString oSQL = new SQLString();
                oSQL.Append(" SELECT ContractLeaseID  FROM SCContractLeases  WHERE LeaseNumber = [@LeaseNumber]");
                oSQL.addString("@LeaseNumber", sLeaseNumber);
                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRes))
                {
                    return oRes.FieldValueID("ContractLeaseID");
                }
                return DG.DB.Utils.Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(oRes);
            }
        }

        /// <summary>
        /// Resets most stored values: IDs go to 0, dates to DateNull, the tax flag ID to 1, Active
        /// to true and the files header ID to 1. The lease company, customer, equipment, cached
        /// code description, Details, the files object and the two auto-properties keep their
        /// values.
        /// </summary>
        private void InitData()
        {
            this._lLeaseID = 0;
            this._strLeaseNumber = "";
            this._lLeaseCodeID = 0;
            this._sLeaseCode = string.Empty;
            this._lTerm = 0;
            this._curDepositAmount = (currency) 0;
            this._curFinancedAmount = (currency) 0;
            this._curPaymentAmount = (currency) 0;
            this._sgInterestRate = 0f;
            this._lTerminationCodeID = 0;
            this._lBuyoutLeaseID = 0;
            this._lGLAccountID = 0;
            this._lGLDepartmentID = 0;
            this._strNotes = "";
            this._lTaxFlagID = 1;
            this._lTaxFlag = 0;
            this._bLocked = false;
            this._bActive = true;
            this._curInventory = (currency) 0;
            this._curPurchases = (currency) 0;
            this._dtTerminationDate = DG.DB.Utils.Basic.DateNull;
            this._dtStartDate = DG.DB.Utils.Basic.DateNull;
            this._lState = 0;
            this._lBillingCycleID = 0;
            this._curPayoffBeforeDeposit = (currency) 0;
            this._curDepositReturned = (currency) 0;
            this._dtGLAdjustmentsCompletedDate = DG.DB.Utils.Basic.DateNull;
            this._lDBFileHeaderID = 1;
            this._lNoteID = 0;
            this._lNoteFlag = 0;
        }

        /// <summary>
        /// Loads by contract and lease with no equipment filter for Details.
        /// </summary>
        public bool Load(int lContractID, int lLeaseID) =>
            this.Load(lContractID, lLeaseID, DG.DB.Utils.Basic.IDNull);

        /// <summary>
        /// Loads the lease that the given contract points to.
        /// </summary>
        public bool Load(int lContractID)
        {
            return this.Load(lContractID, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        /// <summary>
        /// Picks the query from its inputs. With no contract ID but a lease ID, it reads the lease
        /// row directly and supplies BaseBillingCycleID as 0 so the same column read works. In
        /// every other case it joins through SCContracts, takes the lease that contract references
        /// and ignores lLeaseID. For example, Load(IDNull, 42) reads lease 42, while Load(7, 42)
        /// reads whatever lease contract 7 points to. When no row comes back it returns false and
        /// resets the fields; an exception also resets them before it is rethrown.
        /// </summary>
        public bool Load(int lContractID, int lLeaseID, int lEquipmentID)
        {
            bool flag = false;
            DG.DB.Results oRs = null;
            string sSQL = string.Empty;
            flag = true;
            // Stored before the query so the first read of Details loads only this equipment's
            // lines.
            this._lEquipmentID = lEquipmentID;
            try
            {
                if ((lContractID == DG.DB.Utils.Basic.IDNull) & (lLeaseID != DG.DB.Utils.Basic.IDNull))
                {
                    sSQL = "SELECT l.*, BaseBillingCycleID = 0 FROM SCContractLeases l WHERE ContractLeaseID = " + lLeaseID.ToString();
                }
                else
                {
                    sSQL = "SELECT l.*, c.BaseBillingCycleID FROM SCContractLeases l INNER JOIN SCContracts c ON l.ContractLeaseID = c.ContractLeaseID WHERE c.ContractID = " + lContractID.ToString();
                }
                if (Connection.GetResults(sSQL, out oRs))
                {
                    this.LeaseID = oRs.FieldValueInt("ContractLeaseID");
                    this.LeaseNumber = oRs.FieldValueString("LeaseNumber");
                    this.LeaseCompanyID = oRs.FieldValueInt("LeaseCompanyID");
                    this.CustomerID = oRs.FieldValueInt("CustomerID");
                    // Goes through the LeaseCodeID setter, which drops the cached code and
                    // description when the value changes.
                    this.LeaseCodeID = oRs.NZFieldValueInt("LeaseCodeID");
                    this.Term = oRs.FieldValueInt("Term");
                    this.DepositAmount = (currency) oRs.FieldValueCurrency("DepositAmount");
                    this.FinancedAmount = (currency) oRs.FieldValueCurrency("FinancedAmount");
                    this.PaymentAmount = (currency) oRs.FieldValueCurrency("PaymentAmount");
                    this.InterestRate = (float) oRs.FieldValueSingle("InterestRate");
                    this.TerminationCodeID = oRs.NZFieldValueInt("TerminationCodeID");
                    this.TerminationDate = oRs.NZFieldValueDateTime("TerminationDate");
                    this.StartDate = oRs.FieldValueDateTime("StartDate");
                    this.Purchases = (currency) oRs.NZFieldValueCurrency("Purchases");
                    this.Inventory = (currency) oRs.NZFieldValueCurrency("Inventory");
                    this.BuyoutLeaseID = oRs.NZFieldValueInt("BuyoutLeaseID");
                    this.GLAccountID = oRs.NZFieldValueInt("GLAccountID");
                    this.GLDepartmentID = oRs.NZFieldValueInt("GLDeptID");
                    this.Notes = oRs.NZFieldValueString("Notes");
                    this.TaxFlagID = oRs.NZFieldValueInt("TaxFlagID");
                    this.TaxFlag = oRs.NZFieldValueInt("TaxFlag");
                    // Locked is recomputed from the amortization table; the stored Locked column
                    // is not read.
                    this._bLocked = this.LeaseAmortIsBilled(this.LeaseID);
                    this.Active = oRs.FieldValueBool("Active");
                    this.BillingCycleID = oRs.NZFieldValueInt("BaseBillingCycleID");
                    this.PayoffBeforeDeposit = (currency) oRs.NZFieldValueCurrency("PayoffBeforeDeposit");
                    this.DepositReturned = (currency) oRs.NZFieldValueCurrency("DepositReturned");
                    this.GLAdjustmentsCompletedDate = oRs.NZFieldValueDateTime("GLAdjustmentsCompletedDate");
                    this._lDBFileHeaderID = oRs.FieldValueInt("DBFileHeaderID");
                    this._lNoteID = oRs.NZFieldValueInt("NoteID");
                    this._lNoteFlag = oRs.FieldValueInt("NoteFlag");
                    this.SumIndividualAmounts = oRs.FieldValueBool("SumIndividualAmounts");
                    this.UseIndividualTaxcodes = oRs.FieldValueBool("UseIndividualTaxcodes");
                }
                else
                {
                    this.InitData();
                    flag = false;
                }
                Connection.CloseResults(oRs);
                return flag;
            }
            catch (Exception exception1)
            {
                this.InitData();
                flag = false;
                throw DG.Exceptions.Utils.ReissuedException(exception1);
            }
        }

        /// <summary>
        /// Counts the amortization rows for this lease that carry an invoice or a receipt; any
        /// count above zero means billed. A failure in the query or the conversion is also reported
        /// as billed, so a lease whose state can't be read ends up locked when Load uses this
        /// result.
        /// </summary>
        public bool LeaseAmortIsBilled(int lLeaseID)
        {
            bool flag = false;
            DG.DB.Results oR = null;
            string sSQL = string.Empty;
            try
            {
                flag = false;
                sSQL = "SELECT ActiveAmorts = COUNT(LeaseAmortizationID) FROM SCLeaseAmortizations WHERE LinkID = " + lLeaseID.ToString() + " AND (InvoiceID IS NOT NULL OR ReceiptID IS NOT NULL)";
                if (Connection.GetResults(sSQL, out oR) && (Convert.ToDouble(oR.FieldValue("ActiveAmorts")) > 0.0))
                {
                    flag = true;
                }
                Connection.CloseResults(oR);
            }
            catch
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Writes the lease in one transaction and returns true once it commits. A new lease (ID is
        /// IDNull) is inserted and gets its ID from the insert; an existing lease is updated, with
        /// LastUpdate set by the server. Details are saved after the lease row so they can use its
        /// ID, and the amortization schedule is regenerated when State is 3.
        /// </summary>
        public bool Save()
        {
            bool flag = false;
            CoSHAmortization oAmort = null;
            bool cancel = false;
            // Captured before the insert assigns an ID, so a rollback can put the object back into
            // its unsaved state.
            bool isNew = this._lLeaseID == DG.DB.Utils.Basic.IDNull;
            try
            {
                DG.DB.Results oRes = null;
                SQLStatement oSQL = null;
                Connection.BeginTrans(ME_NAME, ref cancel);
                oSQL = new SQLStatement();
                oSQL.Reset("SCContractLeases");
                bool isDuplicate = false;
                DG.DB.Results oRs = null;
                SQLString sqlCheck = null;
                if (this._lLeaseID == DG.DB.Utils.Basic.IDNull)
                {
                    this._bLocked = false;
                    // When the lease number is the next-counter key, numbers are drawn from the
                    // NextLeaseNumber counter until one turns up that no SCContractLeases row
                    // uses; each draw runs its own existence query.
                    if (Consts.IsNextRegCounterKey(this._strLeaseNumber))
                    {
                        isDuplicate = true;
                        sqlCheck = new SQLString();
                        sqlCheck.Append("SELECT 1 FROM SCContractLeases WHERE LeaseNumber = [@LeaseNumber]");
                        while (isDuplicate)
                        {
                            this._strLeaseNumber = DG.DB.Utils.Core.GetRegCounter(0, @"Config\S/C", "NextLeaseNumber");
                            sqlCheck.ResetParams();
                            sqlCheck.addString("@LeaseNumber", this._strLeaseNumber.Trim());
                            if (!Connection.ExecuteSQLStringWithRs(sqlCheck, out oRs))
                            {
                                isDuplicate = false;
                            }
                            Connection.CloseResults(oRs);
                        }
                        sqlCheck = null;
                    }
                }
                // For a locked lease, the number, code, customer, term, amounts, rate, tax, GL,
                // start date and the two sum and tax-code flags are left as stored; only the
                // columns after this block are rewritten.
                if (!this.Locked)
                {
                    oSQL.addString("LeaseNumber", this._strLeaseNumber);
                    oSQL.addZNInt("LeaseCodeID", this._lLeaseCodeID);
                    oSQL.addZNInt("CustomerID", this._lCustomerID);
                    oSQL.addInt("Term", this._lTerm);
                    oSQL.addCurrency("FinancedAmount", this._curFinancedAmount);
                    oSQL.addCurrency("PaymentAmount", this._curPaymentAmount);
                    oSQL.addSingle("InterestRate", this._sgInterestRate);
                    oSQL.addInt("TaxFlagID", this._lTaxFlagID);
                    oSQL.addInt("TaxFlag", this._lTaxFlag);
                    oSQL.addZNInt("GLAccountID", this._lGLAccountID);
                    oSQL.addZNInt("GLDeptID", this._lGLDepartmentID);
                    oSQL.addDate("StartDate", this._dtStartDate);
                    oSQL.addBool("SumIndividualAmounts", SumIndividualAmounts);
                    oSQL.addBool("UseIndividualTaxcodes", UseIndividualTaxcodes);
                }
                // These columns are written for locked and unlocked leases alike.
                oSQL.addZNInt("LeaseCompanyID", this._lLeaseCompanyID);
                oSQL.addCurrency("DepositAmount", this._curDepositAmount);
                oSQL.addZNInt("TerminationCodeID", this._lTerminationCodeID);
                oSQL.addZNInt("BuyoutLeaseID", this._lBuyoutLeaseID);
                oSQL.addZNDate("TerminationDate", this._dtTerminationDate);
                oSQL.addCurrency("Purchases", this._curPurchases);
                oSQL.addCurrency("Inventory", this._curInventory);
                oSQL.addString("Notes", this._strNotes);
                // Writes the lock computed at load time, true after SetLock, or false for a new
                // lease.
                oSQL.addBool("Locked", this._bLocked);
                oSQL.addBool("Active", this.Active);
                oSQL.addCurrency("PayoffBeforeDeposit", this._curPayoffBeforeDeposit);
                oSQL.addCurrency("DepositReturned", this._curDepositReturned);
                oSQL.addZNDateTime("GLAdjustmentsCompletedDate", this._dtGLAdjustmentsCompletedDate);
                oSQL.addZNInt("NoteID", this.NoteID);
                oSQL.addString("UpdatorID", Common.AppUserName);
                if (this._lLeaseID == DG.DB.Utils.Basic.IDNull)
                {
                    oSQL.addInt("NoteFlag", this.NoteFlag);
                    oSQL.addString("CreatorID", Common.AppUserName);
                    // The ID returned by the insert becomes this lease's ID; IDNull means the
                    // insert failed, and the throw below then prevents the commit.
                    this._lLeaseID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Insert);
                    if (this._lLeaseID != DG.DB.Utils.Basic.IDNull)
                    {
                        // Reading Details creates the collection on first access, so this check
                        // always passes and the lines are loaded if they weren't already.
                        if (this.Details != null)
                        {
                            this._oDetails.Save(this._lLeaseID, false);
                        }
                        // State 3 builds the schedule from term, financed amount, payment, rate,
                        // dates and billing cycle; a failed build throws before the commit.
                        if (this._lState == 3)
                        {
                            oAmort = new CoSHAmortization();
                            oAmort.SetMode(1);
                            if (!oAmort.Save(this.LeaseID, this.Term, this.FinancedAmount, this.PaymentAmount, this.InterestRate, this._dtStartDate, this._dtTerminationDate, this._lBillingCycleID))
                            {
                                throw new Exception();
                            }
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    // The server's time is written as a prepared expression instead of a client
                    // value.
                    oSQL.addPreparedString("LastUpdate", "GETDATE()");
                    oSQL.Where.Append("ContractLeaseID = [@ContractLeaseID]");
                    oSQL.Where.addInt("@ContractLeaseID", this._lLeaseID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Update);
                    if (this.Details != null)
                    {
                        this._oDetails.Save(this._lLeaseID, true);
                    }
                    // A locked lease keeps its existing schedule. Otherwise the old schedule is
                    // removed and rebuilt only in State 3, so an unlocked lease in any other state
                    // ends up with no schedule.
                    if (!this.Locked)
                    {
                        oAmort = new CoSHAmortization();
                        oAmort.SetMode(1);
                        oAmort.DeleteTable(this.LeaseID);
                        if ((this._lState == 3) && !oAmort.Save(this.LeaseID, this.Term, this.FinancedAmount, this.PaymentAmount, this.InterestRate, this._dtStartDate, this._dtTerminationDate, this._lBillingCycleID))
                        {
                            throw new Exception();
                        }
                    }
                }
                Connection.CloseResults(oRes);
                Connection.CommitTrans(ME_NAME, ref cancel);
                oSQL = null;
                flag = true;
            }
            finally
            {
                // On rollback, a new lease goes back to IDNull so a retry inserts again instead of
                // updating a row that was never committed.
                if (cancel)
                {
                    Connection.RollbackTrans(ME_NAME, cancel);
                    if (isNew)
                    {
                        this._lLeaseID = DG.DB.Utils.Basic.IDNull;
                    }
                }
                oAmort = null;
            }
            return flag;
        }

        /// <summary>
        /// Marks the lease locked in memory; the next Save stores the flag and leaves the protected
        /// columns alone.
        /// </summary>
        public void SetLock()
        {
            this._bLocked = true;
        }

        /// <summary>
        /// Readies the lease to be saved as a new one. For a renewal, each lease detail is matched
        /// to a contract detail: by equipment and detail instance when the detail has equipment,
        /// otherwise by item, location and detail instance. A matched line loses its ID and takes
        /// the contract detail's financed lease amount, and an unmatched line is removed. Without a
        /// renewal, every line simply loses its ID.
        /// </summary>
        public void SetToCopyMode(bool bRenewal, CoSCContractDetails oContractDetails, CoSCContract oContract)
        {
            // Runs backwards so removing line i leaves the lower indices that are still to be
            // visited unchanged.
            for (int i = this.Details.Count - 1; i >= 0; i--)
            {
                if (bRenewal)
                {
                    bool flag = false;
                    for (int x = oContractDetails.Count - 1; x >= 0; x--)
                    {
                        // A detail with equipment is decided here alone: a mismatch moves on to
                        // the next contract detail, so the item comparison below is reached only
                        // for details without equipment.
                        if (this.Details[i].EquipmentID != DG.DB.Utils.Basic.IDNull)
                        {
                            if ((this.Details[i].EquipmentID != oContractDetails[x].EquipmentID) || (this.Details[i].SCContractDetailInstance != oContractDetails[x].DetailInstance))
                            {
                                continue;
                            }
                            this.Details[i].SetLeaseDetailID(DG.DB.Utils.Basic.IDNull);
                            this.Details[i].FinancedAmount = (currency) oContractDetails[x].LeaseAmountFinanced;
                            flag = true;
                            break;
                        }
                        if ((((this.Details[i].ItemID == oContractDetails[x].ItemID) && (this.Details[i].LocationID == oContractDetails[x].LocationID)) && (this.Details[i].SCContractDetailInstance == oContractDetails[x].DetailInstance)))
                        {
                            this.Details[i].SetLeaseDetailID(DG.DB.Utils.Basic.IDNull);
                            this.Details[i].FinancedAmount = (currency) oContractDetails[x].LeaseAmountFinanced;
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        this.Details.Remove(i, bRenewal);
                    }
                }
                else
                {
                    this.Details[i].SetLeaseDetailID(DG.DB.Utils.Basic.IDNull);
                }
            }
            // For contract extended type 4, the lease takes the contract's start and expiry dates.
            if (oContract.ExtendedTypeID == 4)
            {
                this._dtStartDate = oContract.StartDate;
                this._dtTerminationDate = oContract.ExpDate;
            }
            // Clearing the ID sends the next Save down the insert path, which creates a new lease
            // row.
            this._lLeaseID = DG.DB.Utils.Basic.IDNull;
            this._strLeaseNumber = "(Next)";
        }

        public currency DepositAmount
        {
            get =>
                this._curDepositAmount;
            set
            {
                this._curDepositAmount = value;
            }
        }

        public currency DepositReturned
        {
            get =>
                this._curDepositReturned;
            set
            {
                this._curDepositReturned = value;
            }
        }

        public currency FinancedAmount
        {
            get =>
                this._curFinancedAmount;
            set
            {
                this._curFinancedAmount = value;
            }
        }

        public System.DateTime GLAdjustmentsCompletedDate
        {
            get =>
                this._dtGLAdjustmentsCompletedDate;
            set
            {
                this._dtGLAdjustmentsCompletedDate = value;
            }
        }

        public currency Inventory
        {
            get =>
                this._curInventory;
            set
            {
                this._curInventory = value;
            }
        }

        public currency PayoffBeforeDeposit
        {
            get =>
                this._curPayoffBeforeDeposit;
            set
            {
                this._curPayoffBeforeDeposit = value;
            }
        }

        public currency PaymentAmount
        {
            get =>
                this._curPaymentAmount;
            set
            {
                this._curPaymentAmount = value;
            }
        }

        public currency Purchases
        {
            get =>
                this._curPurchases;
            set
            {
                this._curPurchases = value;
            }
        }

        public System.DateTime StartDate
        {
            get =>
                this._dtStartDate;
            set
            {
                this._dtStartDate = value;
            }
        }

        public System.DateTime TerminationDate
        {
            get =>
                this._dtTerminationDate;
            set
            {
                this._dtTerminationDate = value;
            }
        }

        public bool Active
        {
            get =>
                this._bActive;
            set
            {
                this._bActive = value;
            }
        }

        public int BillingCycleID
        {
            get =>
                this._lBillingCycleID;
            set
            {
                this._lBillingCycleID = value;
            }
        }

        public int BuyoutLeaseID
        {
            get =>
                this._lBuyoutLeaseID;
            set
            {
                this._lBuyoutLeaseID = value;
            }
        }

        public int CustomerID
        {
            get =>
                this._lCustomerID;
            set
            {
                this._lCustomerID = value;
            }
        }

        /// <summary>
        /// Built and loaded on first read, using the lease and equipment IDs current at that
        /// moment; it is kept afterwards, so a later Load does not replace it.
        /// </summary>
        public CoSCContractLeaseDetails Details
        {
            get
            {
                if (this._oDetails == null)
                {
                    this._oDetails = new CoSCContractLeaseDetails();
                    this._oDetails.Load(this._lLeaseID, this._lEquipmentID);
                }
                return this._oDetails;
            }
        }

        /// <summary>
        /// Returns the lease number, as TextID does.
        /// </summary>
        public string Description
        {
            get =>
                this._strLeaseNumber;
        }

        public int GLAccountID
        {
            get =>
                this._lGLAccountID;
            set
            {
                this._lGLAccountID = value;
            }
        }

        public int GLDepartmentID
        {
            get =>
                this._lGLDepartmentID;
            set
            {
                this._lGLDepartmentID = value;
            }
        }

        public int ID =>
            this._lLeaseID;

        public float InterestRate
        {
            get =>
                this._sgInterestRate;
            set
            {
                this._sgInterestRate = value;
            }
        }

        /// <summary>
        /// Changing the code ID empties both cached lookups, so LeaseCode and LeaseCodeDescription
        /// query SCLeaseCodes again.
        /// </summary>
        public int LeaseCodeID
        {
            get =>
                this._lLeaseCodeID;
            set
            {
                if (this._lLeaseCodeID != value)
                {
                    this._sLeaseCode = string.Empty;
                    this._sLeaseCodeDescription = string.Empty;
                }
                this._lLeaseCodeID = value;
            }
        }

        /// <summary>
        /// Fetched from SCLeaseCodes on demand and cached; an empty result is not cached, so a code
        /// with no row runs the query again on each read.
        /// </summary>
        public string LeaseCode
        {
            get
            {
                if (string.IsNullOrEmpty(this._sLeaseCode))
                {
                    this._sLeaseCode = Connection.GetSingleDBValueNZString("LeaseCode", "SCLeaseCodes", "LeaseCodeID = " + this.LeaseCodeID.ToString());
                }
                return this._sLeaseCode;
            }
        }

        /// <summary>
        /// Cached the same way as LeaseCode, including the repeat query when the result is empty.
        /// </summary>
        public string LeaseCodeDescription
        {
            get
            {
                if (string.IsNullOrEmpty(this._sLeaseCodeDescription))
                {
                    this._sLeaseCodeDescription = Connection.GetSingleDBValueNZString("LeaseCodeDescription", "SCLeaseCodes", "LeaseCodeID = " + this.LeaseCodeID.ToString());
                }
                return this._sLeaseCodeDescription;
            }
        }

        public int LeaseCompanyID
        {
            get =>
                this._lLeaseCompanyID;
            set
            {
                this._lLeaseCompanyID = value;
            }
        }

        public int LeaseID
        {
            get =>
                this._lLeaseID;
            set
            {
                this._lLeaseID = value;
            }
        }

        public string LeaseNumber
        {
            get =>
                this._strLeaseNumber;
            set
            {
                this._strLeaseNumber = value;
            }
        }

        /// <summary>
        /// Read-only from outside; only Load and SetLock can make it true, and Save sets it to
        /// false for a new lease.
        /// </summary>
        public bool Locked =>
            this._bLocked;

        /// <summary>
        /// Loaded and saved with the other columns, but InitData leaves it alone, so it keeps its
        /// value after a failed Load.
        /// </summary>
        public bool UseIndividualTaxcodes { get; set; }
        public int NoteFlag
        {
            get =>
                this._lNoteFlag;
            set
            {
                this._lNoteFlag = value;
            }
        }

        public int NoteID
        {
            get =>
                this._lNoteID;
            set
            {
                this._lNoteID = value;
            }
        }

        public string Notes
        {
            get =>
                this._strNotes;
            set
            {
                this._strNotes = value;
            }
        }

        /// <summary>
        /// Not loaded from the database; callers set it, and Save acts when the value is 3.
        /// </summary>
        public int State
        {
            get =>
                this._lState;
            set
            {
                this._lState = value;
            }
        }

        /// <summary>
        /// Like UseIndividualTaxcodes, it is loaded and saved but not reset by InitData.
        /// </summary>
        public bool SumIndividualAmounts { get; set; }

        public int TaxFlag
        {
            get =>
                this._lTaxFlag;
            set
            {
                this._lTaxFlag = value;
            }
        }

        public int TaxFlagID
        {
            get =>
                this._lTaxFlagID;
            set
            {
                this._lTaxFlagID = value;
            }
        }

        public int Term
        {
            get =>
                this._lTerm;
            set
            {
                this._lTerm = value;
            }
        }

        public int TerminationCodeID
        {
            get =>
                this._lTerminationCodeID;
            set
            {
                this._lTerminationCodeID = value;
            }
        }

        public string TextID =>
            this._strLeaseNumber;
    }
}
