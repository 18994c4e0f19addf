namespace DG.EA.BL{
    using System;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils;
    using DG.EA.BL;

    /// <summary>
    /// Receivable/Payable.
    /// </summary>
    public class CoARAPReceivablePayable:DG.Utils.ICoCollectable
    {
        /// <summary>
        /// Enumerators.
        /// </summary>
        /// 
        public enum enumBaseTypeID
        {
            btNotSet = 0,
            btARInvoice = 1,
            btARReceipt = 2,
            btAPVoucher = 3,
            btAPPayment = 4
        }

        private const string ME_NAME = "CoARAPReceivablePayable";

        /// <summary>
        /// Since a receivable or payable is the same with the quantity/Q version, I thought it was excessive to create an entirely different class
        /// just to adjust the table name, as the field names are the same.  So, I've created this mode field, can either be 1 or 2.
        /// Mode 1 indicates standard, mode 2 indicates quantity.  By setting the numeric constant here you can make the 
        /// class act accordingly without creating new classes.
        /// </summary>
        private const int MODE_STANDARD = 1;
        private const int MODE_Q = 2;

        #region Properties
        /// <summary>
        /// This is the source document reference number.
        /// </summary>
        public string Reference { get; set; } = string.Empty;

        /// <summary>
        /// Date
        /// </summary>
        public System.DateTime Date { get; set; } = Basic.DateNull;

        /// <summary>
        /// Date the transaction is due.
        /// </summary>
        public System.DateTime DueDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// List of distributions for this reciveablepayable.
        /// </summary>
        public DG.Utils.CoCollection<CoARAPReceivablePayableApplication> Applications
        {
            get{
                // The lazy getter means the property never returns null unless null is assigned
                // through the setter.
                if (_m_Applications == null){ _m_Applications = new CoCollection<CoARAPReceivablePayableApplication>();};
                return _m_Applications;
                }
            set{ _m_Applications = value;}
        }

        private CoCollection<CoARAPReceivablePayableApplication> _m_Applications;

        /// <summary>
        /// List of distribution for this receivablepayable.
        /// </summary>
        public CoCollection<CoARAPReceivablePayableDist> Distributions
        {
            get{
                if (_m_Distributions == null){_m_Distributions = new DG.Utils.CoCollection<CoARAPReceivablePayableDist>();};
                return _m_Distributions;
                }
            set{_m_Distributions = value;}
                
        }
        private DG.Utils.CoCollection<CoARAPReceivablePayableDist> _m_Distributions;

        /// <summary>
        /// Payment schedule for this receivablepayable.
        /// </summary>
        public CoARAPSchedule Schedule
        {
            get{
                if (_Schedule == null){ _Schedule = new CoARAPSchedule();};
                return _Schedule;
                }
            set{ _Schedule = value;}
        }
        private CoARAPSchedule _Schedule;

        /// <summary>
        /// This is the base for the specific model.  In other words, say we have an application with a 
        /// receivablepayableid of 102 and masterreceivablepayableid of 108.  If this is an User edit,  then the masterreceivablepayable could be used
        /// to hold the root edit so that further edits will all use the same master receivablepayable object.
        /// </summary>
        public CoARAPReceivablePayable MasterReceivablePayable { get; set; }
        #endregion

        #region Variables

        /// <summary>
        /// Primary key of the receivable/payable.
        /// </summary>
        private int _lngReceivablePayableID;

        /// <summary>
        /// Primary key of the receivable/payable.
        /// </summary>
        public int ID
        {
            get{ return _lngReceivablePayableID;}
        }

        /// <summary>
        /// ReceivablePayableID of the parent master RecPay, used for user modified and edited transactions
        /// </summary>
        private int _iMasterReceivablePayableID = Basic.IDNull;

        /// <summary>
        /// ReceivablePayableID of the parent master RecPay, used for user modified and edited transactions
        /// </summary>
        public int MasterReceivablePayableID
        {
            get{ return _iMasterReceivablePayableID;}
            set{ _iMasterReceivablePayableID = value;}
        }

        /// <summary>
        /// Type.
        /// </summary>
        public int TransactionTypeID { get; set; }

        /// <summary>
        /// Which mode does this transaction work under.  See the MODE constants.
        /// </summary>
        private int _iMode = MODE_STANDARD;

        /// <summary>
        /// Accounting Period.
        /// </summary>
        public int Period { get; set; }

        /// <summary>
        /// Date Period.
        /// </summary>
        public int DatePeriod { get; set; }

        /// <summary>
        /// Customer ID.
        /// </summary>
        public int CustomerID { get; set; }

        /// <summary>
        /// Vendor ID.
        /// </summary>
        public int VendorID { get; set; }

        /// <summary>
        /// Amount.
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// Not used much. Prs for Voids this was the amount that was never used for freight, tax etc.
        /// </summary>
        public double OrigUnappliedAmount { get; set; }

        /// <summary>
        /// Open Amount.
        /// </summary>
        public double OpenAmount { get; set; }

        /// <summary>
        /// Temporary open amount.
        /// </summary>
        public double TempOpenAmount { get; set; }

        /// <summary>
        /// Term Discount.
        /// </summary>
        public double TermDiscount { get; set; }

        /// <summary>
        /// Term Discount Base Amount.
        /// </summary>
        public double TermDiscountBaseAmount { get; set; }

        /// <summary>
        /// if true the memo invoice has been flagged as a transaction you can unapply but not edit
        /// </summary>
        public bool IsAMemoUnapplyTransaction { get; set; }

        /// <summary>
        /// Temporary SQL string to store statements to be executed on the underlying open amounts for the previously 
        /// applied transactions.  This exists so that when postings are executed, we know which transactions to update if needed
        /// and so we don't end up creating multiple lists of postings for the same transaction in memory.
        /// </summary>
        private DG.DB.SQLString _sqUpdateApplyTos;

        /// <summary>
        /// Returns the appropriate table name for the given mode.
        /// </summary>
        private string GetARAPReceivablePayablesTableName
        {
            get{
                // Q mode only switches the table names. The fields are the same in both tables.
                if (QMode)
                    return "ARAPQReceivablePayables";
                else
                    return "ARAPReceivablePayables";
            }
        }

        /// <summary>
        /// Returns the appropriate table name for the given mode.
        /// </summary>
        private string GetARAPReceivablePayableApplicationsTableName
        {
            get{
                if (QMode)
                    return "ARAPQReceivablePayableApplications";
                else
                    return "ARAPReceivablePayableApplications";
            }
        }

        /// <summary>
        /// Returns the appropriate table name for the given mode.
        /// </summary>
        private string GetARAPReceivablePayableDistributionsTableName
        {
            get{
                if (QMode)
                    return "ARAPQReceivablePayableDistributions";
                else
                    return "ARAPReceivablePayableDistributions";
            }
        }
        #endregion        

        /// <summary>
        /// Returns summary statistics on the largest distribution in the collection.
        /// </summary>
        public int LargestDistributionIndex { get; set; } = DG.Utils.Consts.INDEX_INVALID;
        public DG.DB.currency LargestDistributionAmount { get; set; } = 0;

        /// <summary>
        /// Returns summary information on the largest application in the list.
        /// </summary>
        public int LargestApplicationIndex { get; set; } = DG.Utils.Consts.INDEX_INVALID;
        public DG.DB.currency LargestApplicationAmount { get; set; } = 0;

        /// <summary>
        /// Balance sheet group of the cashbook used for intercompany entries.
        /// </summary>
        public int CashbookBalanceSheetGroupID { get; set; } = Basic.IDNull;

        /// <summary>
        /// Returns true if the receivablepayable is quantity mode.
        /// </summary>
        public bool QMode
        {
            get{ return (_iMode == MODE_Q);}
            set{_iMode = (value ? MODE_Q : MODE_STANDARD);}
        }

        /// <summary>
        /// Returns the base type for the receivable/payable
        /// </summary>
        public enumBaseTypeID BaseTypeID
        {
            get{
                return ARLibrary.GetReceivablePayableBaseTypeID(TransactionTypeID);
            }
        }

        /// <summary>
        /// Generic reversal of quantities on a receivable/payable so that you can use this 
        /// object for converting lists of rejections to an rebill request.
        /// </summary>
        public void ReverseQuantity()
        {
            ReverseQuantities(false, false, null);
        }

        /// <summary>
        /// Sets a receivable/payable up to be executed for a void.
        /// </summary>
        public void SetForVoid()
        {
            // This overload also empties the schedule. The other SetForVoid overloads leave it as
            // it is.
            this.Schedule.Payments.Clear();
            ReverseQuantities(true, true, null);
        }

        /// <summary>
        /// Sets a receivable/payable up to be executed for a void.
        /// </summary>
        public void SetForVoid(bool bClearReceivablePayableIDs, bool bClearMasterReceivablePayableIDs)
        {
            ReverseQuantities(bClearReceivablePayableIDs, bClearMasterReceivablePayableIDs, null);
        }

        /// <summary>
        /// Sets a receivable/payable up to be executed for a void.
        /// </summary>
        public void SetForVoid(bool bClearReceivablePayableIDs, CoARAPReceivablePayable oOverrideMasterReceivablePayable)
        {
            ReverseQuantities(bClearReceivablePayableIDs, true, oOverrideMasterReceivablePayable);
        }

        /// <summary>
        /// Reverses quantities.
        /// </summary>
        private void ReverseQuantities(bool bClearReceivablePayableIDs, bool bClearMasterReceivablePayableIDs, CoARAPReceivablePayable
            oOverrideMasterReceivablePayable)
        {
            // The reversal negates every amount and resets open amounts to the full negated value.
            // Applications then reduce them again below, so open amounts end up net of the
            // reversed applications.
            if (bClearReceivablePayableIDs) _lngReceivablePayableID = DG.DB.Utils.Basic.IDNull;
            if (oOverrideMasterReceivablePayable != null)
            {
                this.MasterReceivablePayableID = Basic.IDNull;
                this.MasterReceivablePayable = oOverrideMasterReceivablePayable;
            }
            else
                if (bClearMasterReceivablePayableIDs)this.MasterReceivablePayableID = Basic.IDNull;
            Reference = "";
            Amount = -Amount;
            TermDiscount = -TermDiscount;
            OrigUnappliedAmount = 0;
            // OpenAmount is set before the applications are walked, because each application
            // distribution is subtracted from it below. For example, with an amount of 100
            // reversed to -100 and one application of 40 reversed to -40, OpenAmount ends at -60.
            OpenAmount = Amount;
            TermDiscountBaseAmount = -TermDiscountBaseAmount;

            #region Reverse Distributions
            for (int i = 0; i < Distributions.Count; i++)
            {
                Distributions[i].Amount = -Distributions[i].Amount;
                Distributions[i].Discount = -Distributions[i].Discount;
                Distributions[i].TermDiscount = -Distributions[i].TermDiscount;
                Distributions[i].TermDiscountBaseAmount = -Distributions[i].TermDiscountBaseAmount;
                Distributions[i].Tax = -Distributions[i].Tax;
                Distributions[i].Freight = -Distributions[i].Freight;
                Distributions[i].Fee = -Distributions[i].Fee;
                Distributions[i].OpenAmount = Distributions[i].Amount;
                // The balance sheet group is looked up again from branch and division, and the
                // lookup throws if no group matches.
                Distributions[i].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Distributions[i].BranchID, Distributions[i].DivisionID, "APAPReceivablePayableDistributions");
            }
            #endregion

            #region Reverse Applications
            for (int i = 0; i < Applications.Count; i++)
            {
                Applications[i].Amount = -Applications[i].Amount;
                Applications[i].TermDiscount = -Applications[i].TermDiscount;

                for (int j = 0; j < Applications[i].Distributions.Count; j++)
                {
                    //If we have a set of orphaned distributions passed in we want to match them up to the application distribution
                    //so we can leverage existing object references as best we can.
                    int iIndex = Consts.INDEX_INVALID;
                    // Each application distribution must point to one of this document's
                    // distributions, or the method throws. The match uses IDs, so it must run
                    // before any IDs are cleared further down.
                    for (int k = 0; k < Distributions.Count; k++)
                    {
                        if (Distributions[k].ID == Applications[i].Distributions[j].ReceivablePayableDistributionID)
                        {
                            Applications[i].Distributions[j].ReceivablePayableDistribution = Distributions[k];
                            iIndex = k;
                            break;
                        }
                    }
                    if (iIndex == Consts.INDEX_INVALID)
                        throw (new ApplicationException("Distributions did not match up to applications in CoARAPReceivablePayables.ReverseQuantities"));

                    // With an override master, every application distribution must find a master
                    // distribution with the same master distribution ID. After that, the master
                    // link is carried by the object reference and the ID fields are cleared.
                    iIndex = Consts.INDEX_INVALID;
                    if (oOverrideMasterReceivablePayable != null)
                    {
                        for (int k = 0; k < oOverrideMasterReceivablePayable.Distributions.Count; k++)
                        {
                            if (oOverrideMasterReceivablePayable.Distributions[k].MasterReceivablePayableDistributionID == Applications[i].Distributions[j].MasterReceivablePayableDistributionID)
                            {
                                Applications[i].Distributions[j].MasterReceivablePayableDistribution = oOverrideMasterReceivablePayable.Distributions[k];
                                Applications[i].Distributions[j].MasterReceivablePayableID = Basic.IDNull;
                                Applications[i].Distributions[j].MasterReceivablePayableDistributionID = Basic.IDNull;
                                iIndex = k;
                                break;
                            }
                        }

                        if (iIndex == Consts.INDEX_INVALID)
                            throw (new ApplicationException("Distributions did not match up to applications in CoARAPReceivablePayables.ReverseQuantities"));
                    }
                    else
                        if (bClearMasterReceivablePayableIDs)
                        {
                            Applications[i].Distributions[j].MasterReceivablePayableID = Basic.IDNull;
                            Applications[i].Distributions[j].MasterReceivablePayableDistributionID = Basic.IDNull;
                        }

                    if (bClearReceivablePayableIDs)
                        Applications[i].Distributions[j].ReceivablePayableDistributionID = Basic.IDNull;

                    Applications[i].Distributions[j].Amount = -Applications[i].Distributions[j].Amount;
                    Applications[i].Distributions[j].TermDiscount = -Applications[i].Distributions[j].TermDiscount;
                    Applications[i].Distributions[j].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Applications[i].Distributions[j].BranchID, Applications[i].Distributions[j].DivisionID, "APAPReceivablePayableApplications");
                    Applications[i].Distributions[j].ApplyToBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Applications[i].Distributions[j].ApplyToBranchID, Applications[i].Distributions[j].ApplyToDivisionID, "APAPReceivablePayableApplications");
                    // The document and the matched distribution both lose the reversed application
                    // amount. This keeps their open amounts net of what stays applied.
                    this.OpenAmount = (double)((DG.DB.currency)this.OpenAmount - Applications[i].Distributions[j].Amount);
                    Applications[i].Distributions[j].ReceivablePayableDistribution.OpenAmount -= Applications[i].Distributions[j].Amount;

                    // Intercompany accounts are only chosen when the two sides sit in different
                    // balance sheet groups. The sign of the reversed amount picks the direction.
                    if (Applications[i].Distributions[j].ApplyToBalanceSheetGroupID != Applications[i].Distributions[j].BalanceSheetGroupID)
                    {
                        int iApplyToIntercompanyGLID = Basic.IDNull;
                        int iIntercompanyGLID = Basic.IDNull;

                        CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(Applications[i].Distributions[j].Amount > 0, Applications[i].Distributions[j].ApplyToBalanceSheetGroupID, Applications[i].Distributions[j].BalanceSheetGroupID, ref iApplyToIntercompanyGLID, ref iIntercompanyGLID);
                        Applications[i].Distributions[j].ApplyToIntercompanyGLID = iApplyToIntercompanyGLID;
                        Applications[i].Distributions[j].IntercompanyGLID = iIntercompanyGLID;
                    }
                }
            }
            #endregion

            #region Ensure Master ReceivablePayableID and ReceivablePayableID for distributions
            // When master IDs are kept, each distribution's current IDs become its master IDs.
            // This copy must happen before line 436 clears the distribution ID, or the master link
            // is lost.
            for (int i = 0; i < Distributions.Count; i++)//Also, if they're not edits, setup the master ids on the original distribution
            {
                if (bClearMasterReceivablePayableIDs == false)
                {
                    Distributions[i].MasterReceivablePayableID = Distributions[i].ReceivablePayableID;
                    Distributions[i].MasterReceivablePayableDistributionID = Distributions[i].ID;
                }
                if (bClearReceivablePayableIDs)
                    Distributions[i].ID = Basic.IDNull;
            }
            #endregion
        }

        /// <summary>
        /// Clears the masterreceivablepayableid and fieldvalue for the specified rec/pay and all applications and distributions.
        /// </summary>
        public void ClearMasterIDs()
        {
            for (int i = 0; i < Applications.Count; i++)
            {
                for (int j = 0; j < Applications[i].Distributions.Count; j++)
                {
                    Applications[i].Distributions[j].MasterReceivablePayableID = Basic.IDNull;
                    Applications[i].Distributions[j].MasterReceivablePayableDistributionID = Basic.IDNull;
                }
            }
            for (int i = 0; i < Distributions.Count; i++)
            {
                Distributions[i].MasterReceivablePayableID = Basic.IDNull;
                Distributions[i].MasterReceivablePayableDistributionID = Basic.IDNull;
            }
        }

        /// <summary>
        /// Setup to copy this object by clearing all primary keys.
        /// </summary>
        public void SetForCopy()
        {
            ResetIDs(true);
        }

        /// <summary>
        /// Resets receivablepayableids and masterreceivablepayableids on the module specified. Useful for setting up a copy of a receivablepayable
        /// </summary>
        /// <param name="bResetMasterIDs"></param>
        public void ResetIDs(bool bResetMasterIDs)
        {
            this._lngReceivablePayableID = Basic.IDNull;
            if (bResetMasterIDs)
            {
                this.MasterReceivablePayableID = Basic.IDNull;
            }
            this.Reference = "";

            for (int i = 0; i < Applications.Count; i++)
            {
                for (int j = 0; j < Applications[i].Distributions.Count; j++)
                {
                    //Fix up the distribution references and re-save them to zap the main rec pay IDs and 
                    //set the main rec pay on each last.
                    for (int k = 0; k < Distributions.Count; k++)
                    {
                        if (Distributions[k].ID == Applications[i].Distributions[j].ReceivablePayableDistributionID)
                        {
                            Applications[i].Distributions[j].ReceivablePayableDistribution = Distributions[k];
                            break;
                        }
                    }
                    Applications[i].Distributions[j].ReceivablePayableDistributionID = Basic.IDNull;
                    if (bResetMasterIDs)
                    {
                        Applications[i].Distributions[j].MasterReceivablePayableID = Basic.IDNull;
                        Applications[i].Distributions[j].MasterReceivablePayableDistributionID = Basic.IDNull;
                    }
               
                    Applications[i].Distributions[j].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Applications[i].Distributions[j].BranchID, Applications[i].Distributions[j].DivisionID, "APAPReceivablePayableApplications");
                }
            }
            for (int i = 0; i < Distributions.Count; i++)
            {
                Distributions[i].ID = Basic.IDNull;
                if (bResetMasterIDs)
                {
                    Distributions[i].MasterReceivablePayableID = Basic.IDNull;
                    Distributions[i].MasterReceivablePayableDistributionID = Basic.IDNull;
                    Distributions[i].MasterReceivablePayableDistribution = null;
                }
                Distributions[i].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(Distributions[i].BranchID, Distributions[i].DivisionID, "APAPReceivablePayableDistributions");
            }
        }

        /// <summary>
        /// Sets up and assigns intercompany GL fields for distribution rows if necessary. This indicates which
        /// intercompany accounts are affected when someone posts a specific row in a rec/pay transaction.  This information
        /// is utilized to ensure everything posts in proper balance on intercompany transactions (as well as uploaded transactions in the case of XTR)
        /// </summary>
        public void SetUpForIntercompanyEntriesForDistributions(bool bReversing)
        {            
            for (int i = 0; i < Distributions.Count; i++)
            {
                // Rows are skipped when there is no cashbook group or when the group matches. With
                // bReversing set, a negative amount is treated as positive, so the account
                // direction follows the amount after the reversal.
                if ((CashbookBalanceSheetGroupID != Distributions[i].BalanceSheetGroupID) && (CashbookBalanceSheetGroupID != Basic.IDNull))
                {
                    int iCashbookIntercompanyGLID = Basic.IDNull;
                    int iIntercompanyGLID = Basic.IDNull;
                    bool bPositive = Distributions[i].Amount > 0 && !bReversing || Distributions[i].Amount < 0 && bReversing;
                    
                    CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(bPositive, CashbookBalanceSheetGroupID, Distributions[i].BalanceSheetGroupID, ref iCashbookIntercompanyGLID, ref iIntercompanyGLID);
                    Distributions[i].CashbookIntercompanyGLID = iCashbookIntercompanyGLID;
                    Distributions[i].IntercompanyGLID = iIntercompanyGLID;
                }
            }
        }

        /// <summary>
        /// Loads the details for a receivable or payable. Note that all distribution information is loaded as well.
        /// </summary>
        /// <param name="iID"></param>
        /// <param name="eBaseTypeID"></param>
        public void Load(int iID, enumBaseTypeID eBaseTypeID)
        {
            Load(iID, eBaseTypeID, false, false);
        }

        public void Load(int iID, enumBaseTypeID eBaseTypeID, bool bLoadOnlyOpen)
        {
            this.Load(iID, eBaseTypeID, bLoadOnlyOpen, false);
        }
        /// <summary>
        /// Loads the details for a receivable or payable. Note that all distribution information is loaded as well.
        /// </summary>
        /// <param name="iID"></param>
        /// <param name="eBaseTypeID"></param>
        public void Load(int iID, enumBaseTypeID eBaseTypeID, bool bLoadOnlyOpen, bool bMasterMode)
        {
            // An IDNull ID resets the header fields and returns without querying. Distributions
            // and applications are left as they were.
            if (iID == Basic.IDNull)
            {
                _lngReceivablePayableID = 0;
                this.MasterReceivablePayableID = 0;
                Reference = string.Empty;
                TransactionTypeID = 0;
                Date = DG.DB.Utils.Basic.DateNull;
                Period = 0;
                DatePeriod = 0;
                DueDate = Basic.DateNull;
                CustomerID = 0;
                VendorID = 0;
                Amount = 0;
                OrigUnappliedAmount = 0;
                OpenAmount = 0;

                return;
            }
            this.Distributions.Clear();
            this.Applications.Clear();

            DG.DB.SQLString sq = null;
            DG.DB.Results Rs = null;

            sq = new DG.DB.SQLString();

            sq.Append("\r\nSELECT * \r\nFROM [@ARAPReceivablePayablesTableName] \r\nWHERE ReceivablePayableID = [@ReceivablePayableID] ");
            sq.Append("\r\n");
            switch (eBaseTypeID)
            {
                case enumBaseTypeID.btARInvoice:
                case enumBaseTypeID.btARReceipt:
                    sq.Append("\r\nSELECT a.*, div.DivisionNumber, div.DivisionName, b.BranchNumber, b.BranchName, bsg.BalanceSheetGroupNumber, bsg.BalanceSheetGroupName, \r\n        adiv.DivisionNumber [ApplyToDivisionNumber], adiv.DivisionName [ApplyToDivisionName], ab.BranchNumber [ApplyToBranchNumber], ab.BranchName [ApplyToBranchName], absg.BalanceSheetGroupNumber [ApplyToBalanceSheetGroupNumber], absg.BalanceSheetGroupName [ApplyToBalanceSheetGroupName],\r\n          ISNULL(i.InvoiceID, r.ReceiptID) [ApplyToID], rp.Reference [ApplyToReferenceNumber], CAST('' AS VARCHAR(32)) [ApplyToReferenceNumber2], tt.TransactionType [ApplyToType], rp.DueDate [ApplyToDueDate],\r\n          CAST(NULL AS DATETIME) [ApplyToTermDiscDate], rp.OpenAmount [ApplyToOpenAmount], CAST(0 AS INT) [ApplyToGLID], rp.TransactionTypeID [ApplyToTransactionTypeID]\r\nFROM [@ARAPReceivablePayableApplicationsTableName] a\r\n    LEFT JOIN GLDivisions div ON div.DivisionID = a.DivisionID\r\n    LEFT JOIN GLBranches b ON b.BranchID = a.BranchID\r\n    LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = a.BalanceSheetGroupID\r\n    LEFT JOIN GLDivisions adiv ON adiv.DivisionID = a.ApplyToDivisionID\r\n    LEFT JOIN GLBranches ab ON ab.BranchID = a.ApplyToBranchID\r\n    LEFT JOIN GLBalanceSheetGroups absg ON absg.BalanceSheetGroupID = a.ApplyToBalanceSheetGroupID\r\n    LEFT JOIN ARInvoices i ON i.ReceivablePayableID = a.ApplyToReceivablePayableID\r\n    LEFT JOIN ARReceipts r ON r.ReceivablePayableID = a.ApplyToReceivablePayableID \r\n    INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = a.ApplyToReceivablePayableID\r\n    INNER JOIN ShTransactionTypes tt ON tt.TransactionTypeID = rp.TransactionTypeID\r\nWHERE a.[@ReceivablePayableIDName] = [@ReceivablePayableID] \r\n\r\n");
                    break;
                case enumBaseTypeID.btAPVoucher:
                case enumBaseTypeID.btAPPayment:
                    sq.Append("\r\nSELECT a.*, div.DivisionNumber, div.DivisionName, b.BranchNumber, b.BranchName, bsg.BalanceSheetGroupNumber, bsg.BalanceSheetGroupName,\r\n        adiv.DivisionNumber [ApplyToDivisionNumber], adiv.DivisionName [ApplyToDivisionName], ab.BranchNumber [ApplyToBranchNumber], ab.BranchName [ApplyToBranchName], absg.BalanceSheetGroupNumber [ApplyToBalanceSheetGroupNumber], absg.BalanceSheetGroupName [ApplyToBalanceSheetGroupName],\r\n          ISNULL(v.VoucherID, p.PaymentID) [ApplyToID], rp.Reference [ApplyToReferenceNumber], ISNULL(v.InvoiceNumber,'') [ApplyToReferenceNumber2], tt.TransactionType [ApplyToType], rp.DueDate [ApplyToDueDate],\r\n          CAST(NULL AS DATETIME) [ApplyToTermDiscDate], -rp.OpenAmount [ApplyToOpenAmount], ISNULL(v.GLID, 0) [ApplyToGLID], rp.TransactionTypeID [ApplyToTransactionTypeID]\r\nFROM [@ARAPReceivablePayableApplicationsTableName] a\r\n    LEFT JOIN GLDivisions div ON div.DivisionID = a.DivisionID\r\n    LEFT JOIN GLBranches b ON b.BranchID = a.BranchID\r\n    LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = a.BalanceSheetGroupID\r\n    LEFT JOIN GLDivisions adiv ON adiv.DivisionID = a.ApplyToDivisionID\r\n    LEFT JOIN GLBranches ab ON ab.BranchID = a.ApplyToBranchID\r\n    LEFT JOIN GLBalanceSheetGroups absg ON absg.BalanceSheetGroupID = a.ApplyToBalanceSheetGroupID\r\n    LEFT JOIN APVouchers v ON v.ReceivablePayableID = a.ApplyToReceivablePayableID\r\n    LEFT JOIN APPayments p ON p.ReceivablePayableID = a.ApplyToReceivablePayableID\r\n    INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = a.ApplyToReceivablePayableID\r\n    INNER JOIN ShTransactionTypes tt ON tt.TransactionTypeID = rp.TransactionTypeID\r\nWHERE a.[@ReceivablePayableIDName] = [@ReceivablePayableID] ");
                    break;
                default:
                    throw (new System.ApplicationException("ARAPReceivablePayable Base Type ID is not valid"));
            }
            //For edits, loaded the applications with masterids match
            if (bMasterMode)
                sq.Append(" AND a.MasterReceivablePayableID <> a.ApplyToReceivablePayableID ");
            sq.Append("\r\nORDER BY a.ApplyToReceivablePayableID ");
            sq.Append("\r\n");

            // Distributions come back largest open amount first, with ties broken by ID. Code that
            // reads index 0 as the largest row relies on this order.
            sq.Append("\r\n\r\nSELECT d.*, div.DivisionNumber, div.DivisionName, b.BranchNumber, b.BranchName, bsg.BalanceSheetGroupNumber, bsg.BalanceSheetGroupName \r\nFROM [@ARAPReceivablePayableDistributionsTableName] d\r\n    LEFT JOIN GLDivisions div ON div.DivisionID = d.DivisionID\r\n    LEFT JOIN GLBranches b ON b.BranchID = d.BranchID\r\n    LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = d.BalanceSheetGroupID\r\nWHERE d.ReceivablePayableID = [@ReceivablePayableID] [@OpenAmountCriteria]\r\nORDER BY ABS(d.OpenAmount) DESC, d.ReceivablePayableDistributionID ASC ");
            sq.addID("@ReceivablePayableID", iID);
            sq.addPreparedString("@ARAPReceivablePayablesTableName", GetARAPReceivablePayablesTableName);

            //If we're edit mode, I need to grab all of the distributions and applications that have a MasterReceivablePayableID
            //that matches up with the ReceivablePayableID of the rec/pay.  Using the master ids, we identify all transactions
            //owned by this rec/pay.
            if (bMasterMode)
            {
                DG.DB.SQLString sqDistributionsAndApplications = new SQLString();
                // The master-mode query sums every application row owned by this master across all
                // edits. It drops groups whose amount and term discount both net to zero, so only
                // live applications load.
                sqDistributionsAndApplications.Append("\r\n    (SELECT MasterReceivablePayableID, MasterReceivablePayableDistributionID, ApplyToReceivablePayableID, ApplyToReceivablePayableDistributionID, GLID, GLTypeID, BranchID, DivisionID, BalanceSheetGroupID, TermDiscountGLID, TermDiscountDeptID, ApplyToBranchID, ApplyToDivisionID, ApplyToBalanceSheetGroupID, SUM(Amount) [Amount], SUM(TermDiscount) [TermDiscount]\r\n    FROM [@ARAPReceivablePayableApplicationsTableName] \r\n    WHERE MasterReceivablePayableID = [@MasterReceivablePayableIDName] AND MasterReceivablePayableDistributionID <> ApplyToReceivablePayableDistributionID\r\n    GROUP BY MasterReceivablePayableID, MasterReceivablePayableDistributionID, ApplyToReceivablePayableID, ApplyToReceivablePayableDistributionID, GLID, GLTypeID, BranchID, DivisionID, BalanceSheetGroupID, TermDiscountGLID, TermDiscountDeptID, ApplyToBranchID, ApplyToDivisionID, ApplyToBalanceSheetGroupID\r\n    HAVING SUM(Amount) <> 0 OR SUM(TermDiscount) <> 0)");
                sqDistributionsAndApplications.addID("@MasterReceivablePayableIDName", iID);
                sqDistributionsAndApplications.addPreparedString("@ARAPReceivablePayableApplicationsTableName", GetARAPReceivablePayableApplicationsTableName);
                sq.addPreparedString("@ARAPReceivablePayableApplicationsTableName", sqDistributionsAndApplications.getSQLString());
                sq.addPreparedString("@ReceivablePayableIDName", "MasterReceivablePayableID");
                sqDistributionsAndApplications = null;
            }
            else
            {
                sq.addPreparedString("@ARAPReceivablePayableApplicationsTableName", GetARAPReceivablePayableApplicationsTableName);
                sq.addPreparedString("@ReceivablePayableIDName", "ReceivablePayableID");
            }
            sq.addPreparedString("@ARAPReceivablePayableDistributionsTableName", GetARAPReceivablePayableDistributionsTableName);
            if (bLoadOnlyOpen)
                sq.addPreparedString("@OpenAmountCriteria", " AND d.OpenAmount <> 0");
            else
                sq.addPreparedString("@OpenAmountCriteria", "");

            try
            {
                // The header, applications and distributions arrive as three result sets in this
                // order. Each NextResults call moves to the next one.
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sq, out Rs))
                {
                    this._lngReceivablePayableID = Rs.FieldValueInt("ReceivablePayableID");
                    this.MasterReceivablePayableID = Rs.FieldValueInt("MasterReceivablePayableID");
                    Reference = Rs.FieldValueString("Reference");
                    TransactionTypeID = Rs.FieldValueInt("TransactionTypeID");
                    Date = Rs.FieldValueDateTime("Date");
                    Period = Rs.FieldValueInt("Period");
                    DatePeriod = Rs.FieldValueInt("DatePeriod");
                    DueDate = Rs.FieldValueDateTime("DueDate");
                    CustomerID = Rs.NZFieldValueID("CustomerID");
                    VendorID = Rs.NZFieldValueID("VendorID");
                    Amount = (double) Rs.FieldValueCurrency("Amount");
                    TermDiscount = (double) Rs.FieldValueCurrency("TermDiscount");
                    OrigUnappliedAmount = (double) Rs.FieldValueCurrency("OrigUnappliedAmount");
                    OpenAmount = (double) Rs.FieldValueCurrency("OpenAmount");

                    Rs.NextResults();

                    //Load applications
                    int iCur = 0;
                    CoARAPReceivablePayableApplicationDist application;

                    while (Rs.HasMoreRecords())
                    {
                        // Application rows arrive sorted by ApplyToReceivablePayableID. A new
                        // application object starts only when that ID changes, so rows for the
                        // same target are merged into one. This grouping depends on the ORDER BY
                        // added above.
                        if (this.Applications.Count == 0 || Rs.FieldValueID("ApplyToReceivablePayableID") != this.Applications[iCur].ApplyToReceivablePayableID)
                        {
                            CoARAPReceivablePayableApplication o = new CoARAPReceivablePayableApplication();
                            // Master-mode rows come from a grouped query that has no application
                            // ID or distribution ID columns. The master IDs stand in for them, and
                            // ID is left unset.
                            if (bMasterMode)
                                o.ReceivablePayableID = Rs.FieldValueInt("MasterReceivablePayableID");
                            else
                            {
                                o.ID = Rs.FieldValueInt("ReceivablePayableApplicationID");
                                o.ReceivablePayableID = Rs.FieldValueInt("ReceivablePayableID");
                            }
                            o.MasterReceivablePayableID = Rs.FieldValueInt("MasterReceivablePayableID");
                            o.ApplyToReceivablePayableID = Rs.FieldValueInt("ApplyToReceivablePayableID");
                            o.ApplyToTransactionTypeID = Rs.FieldValueInt("ApplyToTransactionTypeID");
                            o.ApplyToBaseTypeID = ARLibrary.GetReceivablePayableBaseTypeID(o.ApplyToTransactionTypeID);
                            o.ApplyToID = Rs.FieldValueID("ApplyToID");
                            o.ApplyToReferenceNumber = Rs.FieldValueString("ApplyToReferenceNumber");
                            o.ApplyToReferenceNumber2 = Rs.FieldValueString("ApplyToReferenceNumber2");
                            o.ApplyToType = Rs.FieldValueString("ApplyToType");
                            o.ApplyToDueDate = Rs.FieldValueDateTime("ApplyToDueDate");
                            o.ApplyToTermDiscDate = Rs.NZFieldValueDateTime("ApplyToTermDiscDate");
                            o.ApplyToOpenAmount = Rs.FieldValueCurrency("ApplyToOpenAmount");
                            o.ApplyToGLID = Rs.FieldValueInt("ApplyToGLID");
                            // An application that targets the document's own master is flagged as
                            // an unapplied master application. Queued documents have IDs of their
                            // own table, which say nothing about posted apply-to IDs.
                            if (!QMode && o.ApplyToReceivablePayableID == this.MasterReceivablePayableID)
                                o.IsAApplyToMasterUnappliedApplication = true;
                            //Calc schedule amounts
                            bool bCalcsWereComplete = true;
                            o.CalcInstallmentAmountsFromApplyToReceivablePayable(out bCalcsWereComplete);

                            this.Applications.Add(o);
                            iCur = this.Applications.Count - 1;
                            o = null;
                        }
                        // The application's totals accumulate across its distribution rows. Each
                        // row's own amount is also kept in a separate distribution object.
                        Applications[iCur].TermDiscount += Rs.FieldValueCurrency("TermDiscount");
                        Applications[iCur].Amount += Rs.FieldValueCurrency("Amount");

                        application = new CoARAPReceivablePayableApplicationDist();
                        application.Amount = Rs.FieldValueCurrency("Amount");
                        application.TermDiscount = Rs.FieldValueCurrency("TermDiscount");
                        application.TermDiscountGLID = Rs.NZFieldValueInt("TermDiscountGLID");
                        application.TermDiscountDeptID = Rs.NZFieldValueInt("TermDiscountDeptID");
                        application.ApplyToReceivablePayableDistributionID = Rs.FieldValueID("ApplyToReceivablePayableDistributionID");
                        application.MasterReceivablePayableDistributionID = Rs.FieldValueID("MasterReceivablePayableDistributionID");

                        if (bMasterMode)
                            application.ReceivablePayableDistributionID = Rs.FieldValueID("MasterReceivablePayableDistributionID");
                        else
                        {
                            application.ReceivablePayableApplicationID = Rs.FieldValueID("ReceivablePayableApplicationID");
                            application.ReceivablePayableDistributionID = Rs.FieldValueID("ReceivablePayableDistributionID");
                        }

                        application.BalanceSheetGroupID = Rs.FieldValueID("BalanceSheetGroupID");
                        application.BalanceSheetGroupNumber = Rs.NZFieldValueString("BalanceSheetGroupNumber");
                        application.BalanceSheetGroupName = Rs.NZFieldValueString("BalanceSheetGroupName");
                        application.DivisionID = Rs.FieldValueID("DivisionID");
                        application.DivisionNumber = Rs.NZFieldValueString("DivisionNumber");
                        application.DivisionName = Rs.NZFieldValueString("DivisionName");
                        application.BranchID = Rs.FieldValueID("BranchID");
                        application.BranchNumber = Rs.NZFieldValueString("BranchNumber");
                        application.BranchName = Rs.NZFieldValueString("BranchName");
                        application.ApplyToBalanceSheetGroupID = Rs.FieldValueID("ApplyToBalanceSheetGroupID");
                        application.ApplyToBalanceSheetGroupNumber = Rs.NZFieldValueString("ApplyToBalanceSheetGroupNumber");
                        application.ApplyToBalanceSheetGroupName = Rs.NZFieldValueString("ApplyToBalanceSheetGroupName");
                        application.ApplyToDivisionID = Rs.FieldValueID("ApplyToDivisionID");
                        application.ApplyToDivisionNumber = Rs.NZFieldValueString("ApplyToDivisionNumber");
                        application.ApplyToDivisionName = Rs.NZFieldValueString("ApplyToDivisionName");
                        application.ApplyToBranchID = Rs.FieldValueID("ApplyToBranchID");
                        application.ApplyToBranchNumber = Rs.NZFieldValueString("ApplyToBranchNumber");
                        application.ApplyToBranchName = Rs.NZFieldValueString("ApplyToBranchName");

                        application.GLID = Rs.FieldValueID("GLID");
                        application.GLTypeID = Rs.FieldValueID("GLTypeID");
                        application.MasterReceivablePayableID = Rs.FieldValueID("MasterReceivablePayableID");
                        application.ApplyToReceivablePayableID = Rs.FieldValueID("ApplyToReceivablePayableID");
                        application.TermDiscount = Rs.FieldValueCurrency("TermDiscount");
                        application.TermDiscountGLID = Rs.NZFieldValueID("TermDiscountGLID");
                        application.TermDiscountDeptID = Rs.NZFieldValueID("TermDiscountDeptID");

                        // The application takes the term discount GL and department from the last
                        // row that carries one. Rows without one do not clear a value set earlier.
                        if (application.TermDiscountGLID != Basic.IDNull)
                        {
                            this.Applications[iCur].TermDiscountGLID = application.TermDiscountGLID;
                            this.Applications[iCur].TermDiscountDeptID = application.TermDiscountDeptID;
                        }

                        this.Applications[iCur].Distributions.Add(application);
                        application = null;

                        Rs.MoveNext();
                    }
                    Rs.NextResults();

                    CoARAPReceivablePayableDist od = null;
                    this.TermDiscountBaseAmount = 0;

                    while (Rs.HasMoreRecords())
                    {
                        od = new CoARAPReceivablePayableDist();
                        od.Load(Rs, true, _lngReceivablePayableID);
                        // The header's TermDiscountBaseAmount is rebuilt as the sum over the
                        // loaded distributions, with penny arithmetic, instead of being read from
                        // the table.
                        this.TermDiscountBaseAmount = (double)((DG.DB.currency)this.TermDiscountBaseAmount + od.TermDiscountBaseAmount);
                        this.Distributions.Add(od);
                        od = null;
                        Rs.MoveNext();
                    }
                    // The schedule is only loaded for vendor invoices and unapproved invoices.
                    // Other documents keep whatever Schedule already held.
                    if (this.VendorID != Basic.IDNull)
                        if (TransactionTypeID == (int)CoARAPTransactionType.INVOICE || TransactionTypeID == (int)CoARAPTransactionType.UNAPPROVED_INVOICE)
                            this.LoadScheduleDetails(iID);
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(Rs);
            }
        }

        /// <summary>
        /// Load the schedule for this rec pay into the schedule property
        /// </summary>
        /// <param name="ReceivablePayableID"></param>
        public void LoadScheduleDetails(int ReceivablePayableID)
        {
            Results rs = null;
            SQLString sqString = new SQLString();
            sqString.Append("SELECT NthPayment, DueDate, Amount FROM ARAPSchedule WHERE ReceivablePayableID = [@iID] ORDER BY NthPayment");
            sqString.addID("@iID", ReceivablePayableID);
            Connection.ExecuteSQLStringWithRs(sqString, out rs);
            while (rs.HasMoreRecords())
            {
                DG.EA.BL.CoARAPSchedulePayment newPayment = new CoARAPSchedulePayment();
                newPayment.NthPayment = rs.FieldValueInt("NthPayment");
                // The stored amount is negated on load, mirroring Save and
                // UpdateScheduledPayments.
                newPayment.Amount = -rs.FieldValueCurrency("Amount");
                newPayment.Date = rs.FieldValueDateTime("DueDate");
                this.Schedule.Payments.Add(newPayment);
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Saves the receivable/payable in one atomic transaction.
        /// </summary>
        public int Save()
        {
            bool bTrans = false;

            DG.DB.SQLStatement sq;
            try
            {
                #region Primary Save
                sq = new DG.DB.SQLStatement();
                sq.Reset(GetARAPReceivablePayablesTableName);

                int iMasterReceivablePayableID = DG.DB.Utils.Basic.IDNull;
                // An attached MasterReceivablePayable object takes priority over the stored ID.
                // This lets a master that was saved earlier in the same run supply its new ID. If
                // that object's ID is still IDNull, the stored ID is kept.
                if (MasterReceivablePayable != null)
                    iMasterReceivablePayableID = MasterReceivablePayable.ID;
                if (iMasterReceivablePayableID == DG.DB.Utils.Basic.IDNull)
                    iMasterReceivablePayableID = this.MasterReceivablePayableID;
                this.MasterReceivablePayableID = iMasterReceivablePayableID;

                sq.addZNInt("MasterReceivablePayableID", this.MasterReceivablePayableID);
                sq.addString("Reference", Reference);
                sq.addInt("TransactionTypeID", TransactionTypeID);
                sq.addDate("Date", Date);
                sq.addInt("Period", Period);
                sq.addInt("DatePeriod", DatePeriod);
                sq.addDate("DueDate", DueDate);
                sq.addZNInt("CustomerID", CustomerID);
                sq.addZNInt("VendorID", VendorID);
                sq.addCurrency("Amount", (DG.DB.currency) Amount);
                sq.addCurrency("TermDiscount", (DG.DB.currency) TermDiscount);
                sq.addCurrency("OrigUnappliedAmount", (DG.DB.currency) OrigUnappliedAmount);
                sq.addCurrency("OpenAmount", (DG.DB.currency) OpenAmount);
                sq.addString("UpdatorID", DG.Environment.Common.AppUserName);
                sq.addPreparedString("LastUpdate", "GETDATE()");

                DG.DB.Connection.BeginTrans("ARAPRecPay", ref bTrans);

                if (_lngReceivablePayableID == DG.DB.Utils.Basic.IDNull)
                {
                    sq.addPreparedString("CreateDate", "GETDATE()");
                    sq.addString("CreatorID", DG.Environment.Common.AppUserName);
                    _lngReceivablePayableID = DG.DB.Connection.ExecuteStatement(sq, DG.DB.SQLStatement.StatementType.stInsert, true);
                }
                else
                {
                    sq.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
                    sq.Where.addInt("@ReceivablePayableID", _lngReceivablePayableID);
                    DG.DB.Connection.ExecuteStatement(sq, DG.DB.SQLStatement.StatementType.stUpdate);
                }

                //Clean up the master ids if needed
                if (this.MasterReceivablePayableID == DG.DB.Utils.Basic.IDNull)
                {
                    sq.Reset(GetARAPReceivablePayablesTableName);
                    sq.addInt("MasterReceivablePayableID", _lngReceivablePayableID);
                    sq.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
                    sq.Where.addInt("@ReceivablePayableID", _lngReceivablePayableID);
                    DG.DB.Connection.ExecuteStatement(sq, DG.DB.SQLStatement.StatementType.stUpdate);
                    this.MasterReceivablePayableID = _lngReceivablePayableID;
                }
                #endregion

                #region Distributions Save

                //Save distributions and ensure they add up to totals correctly.
                DG.DB.currency daDistributionsSum = 0;
                DG.DB.currency daDistributionsTermDiscountSum = 0;
                DG.DB.currency daDistributionsOpenAmountSum = 0;
                for (int i = 0; i < Distributions.Count; i++)
                {
                    //Check to make sure amounts submitted are rounded properly. If they are not RAISE AN EXCEPTION FROM AN ABORTED SAVING
                    if (Distributions[i].Amount != DG.Utils.Numeric.RoundCurrency(Distributions[i].Amount))
                        throw (new System.ApplicationException("Distribution amount is not rounded to the penny on CoARAPReceivablePayables.Save " + Distributions[i].Amount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                    if (Distributions[i].TermDiscount != DG.Utils.Numeric.RoundCurrency(Distributions[i].TermDiscount))
                        throw (new System.ApplicationException("Distribution Term Discount is not rounded to the penny on CoARAPReceivablePayables.Save " + Distributions[i].TermDiscount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                    if (Distributions[i].OpenAmount != DG.Utils.Numeric.RoundCurrency(Distributions[i].OpenAmount))
                        throw (new System.ApplicationException("Distribution open amount is not rounded to the penny on CoARAPReceivablePayables.Save " + Distributions[i].OpenAmount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                    daDistributionsSum += Distributions[i].Amount;
                    daDistributionsTermDiscountSum += Distributions[i].TermDiscount;
                    daDistributionsOpenAmountSum += Distributions[i].OpenAmount;

                    Distributions[i].Save(_lngReceivablePayableID, GetARAPReceivablePayableDistributionsTableName, QMode);
                }

                // The three totals are compared in currency precision after every row has been
                // checked for rounding. Any mismatch throws, and the finally block then rolls back
                // the whole save, including rows already written.
                if (daDistributionsSum != (DG.DB.currency) Amount)
                    throw (new System.ApplicationException("Sum of distributions does not match receivablepayable amount on CoARAPReceivablePayables.Save " + daDistributionsSum.ToString("C4") + " : " + Amount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                if (daDistributionsTermDiscountSum != (DG.DB.currency) TermDiscount)
                    throw (new System.ApplicationException("Sum of term discount distributions does not match receivablepayable term discount amount on CoARAPReceivablePayables.Save " + daDistributionsTermDiscountSum.ToString("C4") + " : " + TermDiscount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                if (daDistributionsOpenAmountSum != (DG.DB.currency) OpenAmount)
                    throw (new System.ApplicationException("Sum of open amount distributions does not match receivablepayable open amount on CoARAPReceivablePayables.Save " + daDistributionsOpenAmountSum.ToString("C4") + " : " + OpenAmount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                //Save applications and ensure they add up to totals correctly
                for (int i = 0; i < Applications.Count; i++)
                {
                    daDistributionsSum = 0;
                    int iSalesTaxCreditMemoID = Basic.IDNull;
                    if (Applications[i].TaxAdjustment)
                        iSalesTaxCreditMemoID = Applications[i].SalesTaxCreditMemo.Save();

                    for (int j = 0; j < Applications[i].Distributions.Count; j++)
                    {
                        if (Applications[i].Distributions[j].Amount != DG.Utils.Numeric.RoundCurrency(Applications[i].Distributions[j].Amount))
                            throw (new System.ApplicationException("Application distribution amount is not rounded to the penny on CoARAPReceivablePayables.Save " + Applications[i].Distributions[j].Amount.ToString("C4") + " : CustomerID = " + CustomerID.ToString() + " : VendorID = " + VendorID.ToString()));

                        Applications[i].Distributions[j].SalesTaxCreditMemoID = iSalesTaxCreditMemoID;

                        // In Q mode each application gets a 1-based sequence number (i + 1).
                        // Standard mode always passes 0.
                        if (QMode)
                            Applications[i].Distributions[j].Save(i + 1, _lngReceivablePayableID, GetARAPReceivablePayableApplicationsTableName, QMode);
                        else
                            Applications[i].Distributions[j].Save(0, _lngReceivablePayableID, GetARAPReceivablePayableApplicationsTableName, QMode);
                        daDistributionsSum += Applications[i].Distributions[j].Amount;
                    }
                    // This check only compares each application with its own distributions.
                    // Nothing here compares application totals with the document amount.
                    if (daDistributionsSum != Applications[i].Amount)
                        throw (new System.ApplicationException("Sum of application distributions does not match application amount on CoARAPReceivablePayables.Save " + daDistributionsSum.ToString("C4") + " : " + Applications[i].Amount.ToString("C4")));
                }

                // The applied-to open amounts are updated in the same transaction as the document,
                // so a failed save rolls them back too. This only runs if
                // PrepareAppliedToSqlUpdateStatementForOpenAmounts was called first.
                if (_sqUpdateApplyTos != null && !_sqUpdateApplyTos.IsEmpty)
                    DG.DB.Connection.ExecuteSQLString(_sqUpdateApplyTos);
                #endregion

                #region Optional Schedule Save
                //Save any scheduled payments
                if (_Schedule != null)
                {
                    // The stored payments are replaced by the ones held here, so saving the same
                    // schedule again does not repeat its rows.
                    sq.Reset("ARAPSchedule");
                    sq.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
                    sq.Where.addInt("@ReceivablePayableID", _lngReceivablePayableID);
                    DG.DB.Connection.ExecuteStatement(sq, DG.DB.SQLStatement.StatementType.stDelete);
                    for (int i = 0; i < Schedule.Payments.Count; i++)
                    {
                        DG.EA.BL.CoARAPSchedulePayment pay = Schedule.Payments[i];
                        sq.Reset("ARAPSchedule");
                        sq.addInt("NthPayment", pay.NthPayment);
                        sq.addInt("ReceivablePayableID", _lngReceivablePayableID);
                        sq.addDate("DueDate", pay.Date);
                        // Schedule amounts are stored with the opposite sign from the object,
                        // matching the negation in LoadScheduleDetails. The two must stay
                        // symmetric, or a round trip flips the sign.
                        sq.addCurrency("Amount", -pay.Amount);
                        sq.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sq.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        DG.DB.Connection.ExecuteStatement(sq, DG.DB.SQLStatement.StatementType.stInsert, false);
                    }
                }
                #endregion

                DG.DB.Connection.CommitTrans("ARAPRecPay", ref bTrans);
                sq = null;
                return _lngReceivablePayableID;
            }
            finally
            {
                //Rollback if fails
                if (bTrans)
                    DG.DB.Connection.RollbackTrans("ARAPRecPay", bTrans);
            }
        }

        /// <summary>
        /// Updates scheduled payments.
        /// </summary>
        public void UpdateScheduledPayments(int RecPayID)
        {
            if (_Schedule != null)
            {
                DG.DB.SQLStatement sq = new DG.DB.SQLStatement();

                for (int i = 0; i < Schedule.Payments.Count; i++)
                {
                    DG.EA.BL.CoARAPSchedulePayment pay = Schedule.Payments[i];
                    // Only edited payments are written. They are matched on document and payment
                    // number, and no new rows are inserted.
                    if (pay.Edited)
                    {
                        sq.Reset("ARAPSchedule");
                        sq.addDate("DueDate", pay.Date);
                        sq.addCurrency("Amount", -pay.Amount);
                        sq.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sq.addPreparedString("LastUpdate", "GETDATE()");
                        sq.Where.Append("ReceivablePayableID = [@ReceivablePayableID] AND NthPayment = [@NthPayment]");
                        sq.Where.addInt("@ReceivablePayableID", RecPayID);
                        sq.Where.addInt("@NthPayment", pay.NthPayment);
                        DG.DB.Connection.ExecuteStatement(sq, DG.DB.SQLStatement.StatementType.stUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the MasterReceivablePayableID and MasterReceivablePayableDistributionID on all applications in Details.  Uses the FIRST distribution
        /// it finds in the master receivablepayable that has a gltype that is unapplied (GLTypeID = 2)
        /// </summary>
        /// <param name="oMasterReceivablePayable"></param>
        /// <param name="Details"></param>
        public void SetMasterReceivablePayableIDsOnApplications(CoARAPReceivablePayable oMasterReceivablePayable, CoShDepositDetails Details)
        {
            CoARAPReceivablePayableDist oMasterReceivablePayableDist = null;
            //Ensure the proper Master Ids are assigned to each application, since the user can switch/change things we want
            // to make sure everything is in line.
            for (int i = 0; i < oMasterReceivablePayable.Distributions.Count; i++)
            {
                // The first unapplied distribution wins. Without one, the method throws before
                // changing any details.
                if (oMasterReceivablePayable.Distributions[i].GLTypeID == (int)CoARAPDistTypeBaseID.UNAPPLIED)
                {
                    oMasterReceivablePayableDist = oMasterReceivablePayable.Distributions[i];
                    break;
                }
            }
            if (oMasterReceivablePayableDist == null)
                throw (new ApplicationException("Unapplied master receivable payable distribution not found."));

            for (int i = 0; i < Details.Count; i++)
            {
                for (int j = 0; j < Details[i].ReceivablePayableApplication.Distributions.Count; j++)
                {
                    // The IDs fall back to the master record's own ID when the distribution
                    // carries no master ID. For example, a distribution with
                    // MasterReceivablePayableID IDNull on a master with ID 108 links to 108.
                    Details[i].ReceivablePayableApplication.Distributions[j].MasterReceivablePayableID = oMasterReceivablePayableDist.MasterReceivablePayableID != Basic.IDNull ? oMasterReceivablePayableDist.MasterReceivablePayableID : oMasterReceivablePayable.ID;
                    Details[i].ReceivablePayableApplication.Distributions[j].MasterReceivablePayableDistributionID = oMasterReceivablePayableDist.MasterReceivablePayableDistributionID != Basic.IDNull ? oMasterReceivablePayableDist.MasterReceivablePayableDistributionID : oMasterReceivablePayableDist.ID;
                    // Only the object reference is copied from the master distribution, not the
                    // distribution itself. When that distribution has no master of its own, the
                    // reference is null even though the IDs fall back to its own values.
                    Details[i].ReceivablePayableApplication.Distributions[j].MasterReceivablePayableDistribution = oMasterReceivablePayableDist.MasterReceivablePayableDistribution;
                }
            }
        }

        /// <summary>
        /// Locates the unapplied vector, if present.
        /// </summary>
        /// <returns></returns>
        public int GetUnappliedOpenDistributionIndex()
        {
            int iIndex = Consts.INDEX_INVALID;
            for (int i = 0; i < Distributions.Count; i++)
            {
                // Only an unapplied distribution with a non-zero open amount counts. The method
                // returns INDEX_INVALID when none has one.
                if (Distributions[i].GLTypeID == (int)CoARAPDistTypeBaseID.UNAPPLIED && Distributions[i].OpenAmount != 0)
                {
                    iIndex = i;
                    break;
                }
            }
            return iIndex;
        }
        
        /// <summary>
        /// Distributes the amount of a transaction in a voiding or edit situation to the Master distribution.  This is used
        /// during edits or voids where the distributions don't already exist but we still need to apply an amount somewhere.  Note that 
        /// so we don't get confused between transactions in the old repositories, isAVoid sets wheter to execute the logic related to the original receivablepayable id
        /// or related to the receivablepayable contained within the object.
        /// </summary>
        public void DistributeAmountOnVoidOrApply(int iAppliedReceivablePayableID, enumBaseTypeID eBaseTypeID, bool bSetForVoid, bool bIsVoidingTransaction)
        {
            // The document is reversed first so that the application built below works on negated
            // amounts and cleared IDs.
            if (bSetForVoid)
                SetForVoid(true, true);

            //Create a new application on a void with the total amount 
            CoARAPReceivablePayableApplication oApplication = new CoARAPReceivablePayableApplication();

            //Load the apply to receivablepayable
            oApplication.ApplyToReceivablePayable.Load(iAppliedReceivablePayableID, eBaseTypeID);
            //Distribute it to our new object, which given the IDs will distribute correctly to the AppliedTo receivablepayable distributions.
            oApplication.DistributeAmountToDistributions(this, oApplication.Amount, oApplication.TermDiscount, oApplication.Amount, false, true /*partial apply*/, bIsVoidingTransaction);

            //the object now contains a series of distributions with appropriate master ids and ids.  Add this object to the applications list
            if (oApplication.Distributions.Count > 0)
                Applications.Add(oApplication);

            //Ensure distributions have their correct intercompany gl ids set. We need to do this now so all distributions are complete.
            for (int i = 0; i < Applications.Count; i++)
            {
                for (int j = 0; j < Applications[i].Distributions.Count; j++)
                {
                    if (Applications[i].Distributions[j].ApplyToBalanceSheetGroupID != Applications[i].Distributions[j].BalanceSheetGroupID)
                    {
                        int iApplyToIntercompanyGLID = Basic.IDNull;
                        int iIntercompanyGLID = Basic.IDNull;

                        // A voiding transaction takes the account direction from a positive
                        // amount, and an edit takes it from a negative one. The opposite signs
                        // match the opposite sign of the amounts.
                        if (bIsVoidingTransaction)
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(Applications[i].Distributions[j].Amount > 0, Applications[i].Distributions[j].ApplyToBalanceSheetGroupID, Applications[i].Distributions[j].BalanceSheetGroupID, ref iApplyToIntercompanyGLID, ref iIntercompanyGLID);
                        else
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(Applications[i].Distributions[j].Amount < 0, Applications[i].Distributions[j].ApplyToBalanceSheetGroupID, Applications[i].Distributions[j].BalanceSheetGroupID, ref iApplyToIntercompanyGLID, ref iIntercompanyGLID);
                        Applications[i].Distributions[j].ApplyToIntercompanyGLID = iApplyToIntercompanyGLID;
                        Applications[i].Distributions[j].IntercompanyGLID = iIntercompanyGLID;
                    }
                }
            }
            oApplication = null;
        }

        /// <summary>
        /// Distributes the amount of a transaction in a voiding or edit situation to the Master distribution.  This is used
        /// during edits or voids where the distributions don't already exist but we still need to apply an amount somewhere.  Note that 
        /// so we don't get confused between transactions in the old repositories, isAVoid sets wheter to execute the logic related to the original receivablepayable id
        /// or related to the receivablepayable contained within the object.
        /// </summary>
        public void OnVoidDistributeOpenAmountToMasterUnappliedDistAndEnsureLink(int iAppliedReceivablePayableID, int iUnappliedGLID, bool bSetMasterIDs)
        {
            //Create a new application on a void with the total amount 
            CoARAPReceivablePayableApplication oApplication = new CoARAPReceivablePayableApplication();

            //Load the apply to receivablepayable
            oApplication.ApplyToReceivablePayable.Load(iAppliedReceivablePayableID, this.BaseTypeID);

            //Create a firmlinked application, then setup by finding positive totals on the applied-to rec/pay and applying a negative amount to the Distribution rows likewise
            for (int i = 0; i < this.Distributions.Count; i++)
            {
                DG.EA.BL.CoARAPReceivablePayableDist distThis = this.Distributions[i];

                for (int j = 0; j < oApplication.ApplyToReceivablePayable.Distributions.Count; j++)
                {
                    CoARAPReceivablePayableDist distApplyToReceivablePayable = oApplication.ApplyToReceivablePayable.Distributions[j];
                    // Only this document's unapplied rows match, and only against a target row
                    // with the same GL, type, division and branch. Each of this document's rows
                    // takes at most its first match and then has its open amount zeroed.
                    if (distThis.DistTypeID == (int)CoARAPDistTypeBaseID.UNAPPLIED && distThis.GLTypeID == (int)CoARAPDistTypeBaseID.UNAPPLIED &&
                        distThis.GLID == distApplyToReceivablePayable.GLID &&
                        distThis.GLTypeID == distApplyToReceivablePayable.GLTypeID &&
                        distThis.DivisionID == distApplyToReceivablePayable.DivisionID &&
                        distThis.BranchID == distApplyToReceivablePayable.BranchID)
                    {
                        oApplication.Distributions.Add(distApplyToReceivablePayable.CreateApplicationDistributionFromMe(-distApplyToReceivablePayable.Amount, distThis, bSetMasterIDs));
                        oApplication.Amount += -distApplyToReceivablePayable.Amount;
                        distThis.OpenAmount = 0;
                        break;
                    }
                }
            }

            //If the application resulted in entries, simply add the application and call it a day
            if (oApplication.Distributions.Count > 0)
            {
                oApplication.IsAApplyToMasterUnappliedApplication = true;
                this.Applications.Add(oApplication);
                return;
            }

            //The transaction is being set from a known amount to a zero amount.  In order to record this in the GL,
            //we need to have a distribution in both.
            int iBranchID = oApplication.ApplyToReceivablePayable.Distributions[0].BranchID;
            int iDivisionID = oApplication.ApplyToReceivablePayable.Distributions[0].DivisionID;
            int iBalanceSheetGroupID = oApplication.ApplyToReceivablePayable.Distributions[0].BalanceSheetGroupID;
            oApplication.DistributeAmountToMasterUnappliedDistribution(0, iBranchID, iDivisionID, iUnappliedGLID, bSetMasterIDs);

            if (oApplication.Distributions.Count > 0)
            {
                // An empty unapplied distribution with zero open amount is added, so the
                // zero-amount application has its own side to post against in the ledger.
                CoARAPReceivablePayableDist dUnappliedDist = new CoARAPReceivablePayableDist();
                dUnappliedDist.BalanceSheetGroupID = iBalanceSheetGroupID;
                dUnappliedDist.DivisionID = iDivisionID;
                dUnappliedDist.BranchID = iBranchID;
                dUnappliedDist.GLTypeID = (int)CoARAPDistTypeBaseID.UNAPPLIED;
                dUnappliedDist.DistTypeID = (int)CoARAPDistTypeBaseID.UNAPPLIED;
                dUnappliedDist.GLID = iUnappliedGLID;
                dUnappliedDist.OpenAmount = 0;
                this.Distributions.Add(dUnappliedDist);
                foreach (CoARAPReceivablePayableApplicationDist dist in oApplication.Distributions)
                    dist.ReceivablePayableDistribution = dUnappliedDist;
                oApplication.IsAApplyToMasterUnappliedApplication = true;
                this.Applications.Add(oApplication);
            }
            else
                throw (new System.ApplicationException("Distributions are empty"));
            oApplication = null;
        }

        /// <summary>
        /// Prepares a SQL string for updating the open amounts on applied-to records.  This query, if executed during the transaction
        /// is "firelinked," meaning that when a document is voided its open amounts will also be restored (not as a seperate transaction.)
        /// This way you can do this task behind the scenes without any double posting.
        /// </summary>
        public void PrepareAppliedToSqlUpdateStatementForOpenAmounts()
        {
            // This rebuilds the statement from scratch each time, so only the latest set of
            // Applications is posted. If Applications is empty, the string stays empty and Save
            // skips it.
            _sqUpdateApplyTos = new DG.DB.SQLString();
            DG.DB.SQLString sqDist = new DG.DB.SQLString();
            DG.DB.SQLString sqApplyTo = new DG.DB.SQLString();
            for (int i = 0; i < this.Applications.Count; i++)
            {
                sqApplyTo.Reset();
                enumBaseTypeID eBaseTypeID = Applications[i].ApplyToReceivablePayable.BaseTypeID;
                switch (eBaseTypeID)
                {
                    case enumBaseTypeID.btAPPayment:
                        {
                            sqApplyTo.Append("\r\n");
                            sqApplyTo.Append("UPDATE APPayments SET OpenAmount = OpenAmount + [@AppliedAmount] WHERE ReceivablePayableID = [@RPID]");
                            break;
                        }
                    case enumBaseTypeID.btARInvoice:
                        {
                            sqApplyTo.Append("\r\n");
                            // Invoices change Due and TermDiscount, not OpenAmount. The applied
                            // amount's sign decides the direction.
                            sqApplyTo.Append("UPDATE ARInvoices SET Due = Due + [@AppliedAmount], TermDiscount = TermDiscount - [@TermDiscount]  WHERE ReceivablePayableID = [@RPID]");
                            break;
                        }
                    case enumBaseTypeID.btARReceipt:
                        {
                            sqApplyTo.Append("\r\n");
                            // Receipts subtract the applied amount, while payments and invoices
                            // add it. The signs differ by base type and must stay in step with how
                            // each table stores its open balance.
                            sqApplyTo.Append("UPDATE ARReceipts SET OpenAmount = OpenAmount - [@AppliedAmount] WHERE ReceivablePayableID = [@RPID]");
                            break;
                        }
                    case enumBaseTypeID.btAPVoucher:
                        {
                            sqApplyTo.Append("\r\n");
                            // Vouchers reduce Due and raise TermDiscount, which is the mirror of
                            // the invoice update above. A payable's applied amounts carry the
                            // opposite sign to a receivable's.
                            sqApplyTo.Append("UPDATE APVouchers SET Due = Due - [@AppliedAmount], TermDiscount = TermDiscount + [@TermDiscount] WHERE ReceivablePayableID = [@RPID]");
                            break;
                        }
                    default:
                        {
                            throw (new System.ApplicationException("Invalid receivable payable transaction type"));
                        }
                }
                //Ensure Applications[i].Distributions[j].ApplyToReceivablePayableDistribution.OpenAmount is set appropriately
                for (int j = 0; j < Applications[i].Distributions.Count; j++)
                {
                    sqDist.Reset();
                    sqDist.Append("\r\n");
                    sqDist.Append("UPDATE ARAPReceivablePayableDistributions SET OpenAmount = OpenAmount + [@DistAppliedAmount], TermDiscount = TermDiscount - [@DistTermDiscount] WHERE ReceivablePayableDistributionID = [@RPDistID]");
                    sqDist.addID("@RPDistID", Applications[i].Distributions[j].ApplyToReceivablePayableDistributionID);
                    // The distribution's open amount moves by amount plus term discount, because
                    // the discount also settles the balance. For example, an amount of -95 and a
                    // discount of -5 adds -100 to OpenAmount and subtracts -5 from TermDiscount.
                    sqDist.addDouble("@DistAppliedAmount", Applications[i].Distributions[j].Amount + Applications[i].Distributions[j].TermDiscount);
                    sqDist.addDouble("@DistTermDiscount", Applications[i].Distributions[j].TermDiscount);
                    sqApplyTo.Append(sqDist.getSQLString());
                }

                sqApplyTo.Append("\r\n");
                sqApplyTo.Append("UPDATE ARAPReceivablePayables SET OpenAmount = OpenAmount + [@AppliedAmount], TermDiscount = TermDiscount - [@TermDiscount] WHERE ReceivablePayableID = [@RPID]");
                sqApplyTo.addID("@RPID", Applications[i].ApplyToReceivablePayable.ID);
                // This uses the same rule as the distribution rows: the applied-to open amount
                // moves by amount plus term discount. The SQL is only prepared here; Save runs it
                // inside its transaction after the applications are written.
                sqApplyTo.addDouble("@AppliedAmount", Applications[i].Amount + Applications[i].TermDiscount);
                sqApplyTo.addDouble("@TermDiscount", Applications[i].TermDiscount);
                _sqUpdateApplyTos.Append(sqApplyTo.getSQLString());
            }
        }
    }
}
