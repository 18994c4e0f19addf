/*
 * Holds a cash-book journal's header fields and three line collections: general-ledger details,
 * transfers, and receipts with their distributions. It loads those lines from the CBJournal tables
 * by journal ID, can turn a loaded journal into its voiding form, and checks that the journal
 * balances before posting. ValidateForPostingAndCalcAmounts subtracts the lines from the header
 * Amount, fills intercompany GL IDs where balance sheet groups differ, and throws unless the
 * remainder rounds to zero. SetForVoid must run before validation, because it sets IsVoid (which
 * the reversal choice reads) and acts only on lines already in the collections.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using DG.Resources;

namespace DG.EA.BL
{
	/// <summary>
	/// A cash-book journal.
	/// </summary>
	[ProgId( "CoCBJournal_NET.CoCBJournal" )]
	public class CoCBJournal
	{
		#region Class Level Declarations ********************************************
		/// <summary>
		/// Also used as the resource section name when SetForVoid looks up the localized "Void"
		/// prefix.
		/// </summary>
		private const string ME_NAME = "CoCBJournal";
        /// <summary>
        /// Cached by AcctProtection_GLID; it stays null until that property is first read.
        /// </summary>
        private Core.CoGLAcctProtection _objAcctProtection_GLID;
		#endregion

        #region Public Property Accessors

        /// <summary>
        /// Cash-book account ID; SetForVoid uses it to look up the account's BalanceSheetGroupID in
        /// CBAccounts.
        /// </summary>
        public int GLID { get; set; }

        public string JournalNumber { get; set; } = string.Empty;

        public int DatePeriod { get; set; }
        public int Period { get; set; }
        public int VoidID { get; set; }
        public bool IsVoid { get; set; }
        public string JournalType { get; set; } = string.Empty;
        public DateTime transdate { get; set; } = Basic.DateNull;

        public Core.CoGLAcctProtection AcctProtection_GLID
        {
            get {
                // Created and loaded against CBReceipts/GLID on first access, then reused for the
                // life of this journal.
                if (_objAcctProtection_GLID == null)
                {
                    _objAcctProtection_GLID = new Core.CoGLAcctProtection();
                    _objAcctProtection_GLID.Load("CBReceipts", "GLID");
                }
                return _objAcctProtection_GLID;
            }
        }

        public string Method { get; set; } = string.Empty;

        public string CheckNumber
        {
            get { return _sCheckNumber; }
            set { _sCheckNumber = value; }
        }


        public DateTime CheckDate { get; set; } = Basic.DateNull;
        public string CardNumber { get; set; } = string.Empty;
        public string BnCdNumber { get; set; } = string.Empty;
        public DateTime CardExpDate { get; set; } = Basic.DateNull;
        public string EFTReference { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Header amount that validation starts from and reduces by each line; SetForVoid does not
        /// negate it.
        /// </summary>
        public currency Amount { get; set; } = 0;
        /// <summary>
        /// Basic.IDNull here turns off intercompany calculation for details and receipt
        /// distributions; SetForVoid reloads it from CBAccounts.
        /// </summary>
        public int CashbookBalanceSheetGroupID { get; set; } = Basic.IDNull;
        /// <summary>
        /// CoCB.PostJournal chooses which rights area to check from this value, and values it does
        /// not list skip the check.
        /// </summary>
        public int TransactionTypeID { get; set; } = Basic.IDNull;

        /// <summary>
        /// These collections start empty; the Load methods clear and refill them, and SetForVoid
        /// and validation walk them by index.
        /// </summary>
        public CoGLJournalDetails Details { get; set; } = new CoGLJournalDetails();
        public CoCBJournalTransfers Transfers { get; set; } = new CoCBJournalTransfers();
        public CoCBJournalReceipts Receipts { get; set; } = new CoCBJournalReceipts();

        #endregion


        #region member fields

        private string _sCheckNumber = "";

        #endregion member fields

		#region Constructor & Destructor - Public *******************************
		/// <summary>
		/// Constructor.
		/// </summary>
		public CoCBJournal()
		{
		}
		#endregion

		#region Methods - Public ****************************************************
		/// <summary>
		/// Returns a GL Journal Detail object.
		/// </summary>
		/// <returns>CoGLJournalDetail</returns>
		public CoGLJournalDetail CreateJournalDetail()
		{
			return new CoGLJournalDetail();
		}

		/// <summary>
		/// Returns a Transfer object.
		/// </summary>
		/// <returns></returns>
		public CoCBJournalTransfer CreateJournalTransfer()
		{
			return new CoCBJournalTransfer();
		}

		/// <summary>
		/// Returns a Receipt object.
		/// </summary>
		/// <returns></returns>
		public CoCBJournalReceipt CreateJournalReceipt()
		{
			return new CoCBJournalReceipt();
		}
		#endregion

		#region Methods - Friend ****************************************************
		/// <summary>
		/// Checks journal for posting and calculates any needed amounts.
		/// </summary>
		/// <remarks>
		/// Assumes GL journal has been created and will be passed into the function.
		/// </remarks>
		public void ValidateForPostingAndCalcAmounts()
		{
			// Starts from the header Amount and subtracts each detail, plus each transfer and
			// receipt unless JournalType is "R". For example, Amount 100 with details 60 and 40
			// leaves 0 and passes, while details 60 and 30 leave 10 and throw. Along the way it
			// writes intercompany GL IDs onto lines whose balance sheet group differs from the
			// relevant other group.
			bool blnCashbookChanged;
			currency curAmt = 0;

			//Start reducing the cash book amount by each of the total lines amounts and validate:
			//This will catch receipts being validated for void that don't have the "void" amount.
			curAmt = this.Amount;
			
			for (int i=0;i < Details.Count;i++)
			{
				// A detail needs intercompany accounts only when the cash book has a group (not
				// Basic.IDNull) and the detail's group differs from it.
				curAmt -= Details[i].Amount;
				//
				// Calculate intercompany account.
				//
				blnCashbookChanged=(CashbookBalanceSheetGroupID!=Details[i].BalanceSheetGroupID && CashbookBalanceSheetGroupID != Basic.IDNull);
				
				//Only need these if they are different
				if (blnCashbookChanged)
				{
				
					// Both IDs start as Basic.IDNull and are overwritten through ref by
					// GetIntercompanyAccounts.
					int iCashbookIntercompanyGLID=Basic.IDNull;
					int iIntercompanyGLID=Basic.IDNull;

					//determine whether we need to reverse the geninteraccts from the db.
					//expense accounts are debits and are always payable
					bool blnReverseIntercompanyEntries = (Details[i].Amount < 0 && !IsVoid) || (Details[i].Amount > 0 && IsVoid);
					// The reverse flag is true for a negative amount on a normal journal or a
					// positive one on a void. A line therefore keeps the same choice after
					// SetForVoid negates it: 50 not voided gives false, and -50 with IsVoid also
					// gives false. A zero amount gives false either way.
					CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(blnReverseIntercompanyEntries,  CashbookBalanceSheetGroupID ,Details[i].BalanceSheetGroupID,
						ref iCashbookIntercompanyGLID, ref iIntercompanyGLID);

                    // Written only for lines whose groups differ; other lines keep whatever IDs
                    // they already had.
                    Details[i].CashbookIntercompanyGLID = iCashbookIntercompanyGLID;
                    Details[i].IntercompanyGLID = iIntercompanyGLID;
				}
			}


            // For journal type "R", transfers and receipts are neither subtracted nor checked, so
            // only details must balance against Amount.
            if (JournalType != "R")
            {
                for (int i = 0; i < Transfers.Count; i++)
                {
                    // Transfers compare their own source and destination groups, not the cash
                    // book's, and have no Basic.IDNull guard. So one group set and the other
                    // Basic.IDNull still counts as different.
                    curAmt -= Transfers[i].Amount;
                    // Calculate intercompany account.
                    //
                    // check that the two balance sheet groups are different.
                    //
                    //Only need these if they are different
                    if (Transfers[i].SourceBalanceSheetGroupID != Transfers[i].BalanceSheetGroupID)
                    {

                        int iSourceInterCompanyGLID = Basic.IDNull;
                        int iInterCompanyGLID = Basic.IDNull;

                        //determine whether we need to reverse the geninteraccts from the db.
                        //banks accounts are debits and are receiveable
                        bool blnReverseIntercompanyEntries = (Transfers[i].Amount < 0 && !IsVoid) || (Transfers[i].Amount > 0 && IsVoid);
                        // Same sign rule as for details, with the transfer's source group in the
                        // place the cash book group takes for details.
                        CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(blnReverseIntercompanyEntries,  Transfers[i].SourceBalanceSheetGroupID,  Transfers[i].BalanceSheetGroupID,
                            ref iSourceInterCompanyGLID, ref iInterCompanyGLID);

                        Transfers[i].SourceInterCompanyGLID = iSourceInterCompanyGLID;
                        Transfers[i].InterCompanyGLID = iInterCompanyGLID;
                    }
                }


                for (int i = 0; i < Receipts.Count; i++)
                {
                    // Each receipt is subtracted once at its own amount; its distributions are
                    // checked only against that receipt, not against the header.
                    curAmt -= Receipts[i].Amount;
                    currency distributedTotal = 0;
                    for (int j = 0; j < Receipts[i].Distributions.Count; j++)
                    {
                        CoCBDistribution d = Receipts[i].Distributions[j];
                        // Distributions use the same cash-book comparison and Basic.IDNull guard
                        // as details.
                        blnCashbookChanged = (CashbookBalanceSheetGroupID != d.BalanceSheetGroupID && CashbookBalanceSheetGroupID != Basic.IDNull);

                        //Only need these if they are different
                        if ( blnCashbookChanged)
                        {
                            //determine whether we need to reverse the geninteraccts from the db.
                            //expense accounts are debits and are always payable
                            bool blnReverseIntercompanyEntries = (d.Amount < 0 && !IsVoid) || (d.Amount > 0 && IsVoid);
                            int iCashbookIntercompanyGLID=Basic.IDNull;
                            int iIntercompanyGLID=Basic.IDNull;
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(blnReverseIntercompanyEntries,  CashbookBalanceSheetGroupID ,  d.BalanceSheetGroupID ,
                                ref iCashbookIntercompanyGLID, ref iIntercompanyGLID);
                            d.CashbookIntercompanyGLID = iCashbookIntercompanyGLID;
                            d.IntercompanyGLID = iIntercompanyGLID;

                        }
                        // Summed for every distribution, whether or not intercompany IDs were set.
                        distributedTotal += d.Amount;
                        d = null;
                    }

                    // A receipt with no distributions is rejected even when its amount is zero,
                    // because this check comes before the total comparison.
                    if (Receipts[i].Distributions.Count == 0)
                        throw new ApplicationException("CBJournalReceiptDistributions are empty");

                    // An exact comparison with no rounding: a receipt of 100 with distributions 60
                    // and 40 passes, while 60 and 30 throws.
                    if (distributedTotal != Receipts[i].Amount)
                        throw new ApplicationException("CBJournalReceiptDistributions amounts don't match CBJournlReceipts");
                }
            }

			// Rounding to four decimals absorbs tiny leftovers from the double conversion. Any
			// remainder after that means debits and credits differ, which raises an
			// InformationalException.
			curAmt=(currency)System.Math.Round((double)curAmt,4);
			if (curAmt > 0 || curAmt < 0)
			{     
                throw new DG.Exceptions.InformationalException("Journal entry debits and credits must balance.");
			}
		}       

		/// <summary>
		/// Flip flop the data for voiding.
		/// </summary>
		public void SetForVoid()
		{
			// Set first because validation reads IsVoid to decide on reversed intercompany
			// entries.
			this.IsVoid = true;

			// Refreshed from the CBAccounts row for GLID, so intercompany checks for the void use
			// the account's group as it stands now.
			this.CashbookBalanceSheetGroupID = Connection.GetSingleDBValueNZInt("BalanceSheetGroupID","CBAccounts", "AccountID = " + this.GLID);

			//now reverse the balance sheet groups
			for (int i = 0; i <  Receipts.Count; i++)
			{
					// Receipts and their distributions are negated together, so each receipt still
					// equals the sum of its distributions when validated.
					Receipts[i].Amount = -Receipts[i].Amount;
					for(int j=0;j< Receipts[i].Distributions.Count;j++)
					 {
                        CoCBDistribution dist = Receipts[i].Distributions[j];
						dist.Amount = -dist.Amount;
						dist = null;	
					 }
			}

			for (int i=0; i < Transfers.Count; i++ )
			{
				Transfers[i].Amount = -Transfers[i].Amount;
				
				// Prefixes the localized "Void" text in brackets, then trims the result to 255
				// characters.
				Transfers[i].Description = "[" + Strings.StringGet(CoCBJournal.ME_NAME, "Void" ) + "] " + Transfers[i].Description;
				Transfers[i].Description = StringUtils.TrimString( Transfers[i].Description, 255 );
                //
                // Check if the account changed and refresh the group from the CBAccounts
                //
                int iGroupID = Connection.GetSingleDBValueNZInt( "BalanceSheetGroupID", "CBAccounts", "AccountID = " + Transfers[i].GLID.ToString() );
                // A transfer's destination group is replaced only when its account has a group in
                // CBAccounts, and its source group only when the cash book has one; otherwise the
                // loaded values stay.
                if ( iGroupID != Basic.IDNull )
                {
                    Transfers[i].BalanceSheetGroupID = iGroupID;
                }
                if ( CashbookBalanceSheetGroupID != Basic.IDNull )
                {
                    Transfers[i].SourceBalanceSheetGroupID = CashbookBalanceSheetGroupID;
                }
			}


			for (int i=0; i < Details.Count;++i )
			 {
				// Details are negated and prefixed like transfers, and their group is re-derived
				// from BranchID and DivisionID rather than kept from the loaded row.
				Details[i].Amount = -Details[i].Amount;
				Details[i].Description = "[" + Strings.StringGet(CoCBJournal.ME_NAME, "Void" ) + "] " + Details[i].Description;
				Details[i].Description = StringUtils.TrimString(Details[i].Description,255);
                // Must get from BalanceSheetGroups in case department has been updated
                Details[i].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( Details[i].BranchID, Details[i].DivisionID, "CBJournalDetail" );
			 }
		}


		/// <summary>
		/// Load Receipts.
		/// </summary>
		/// <param name="iJournalID"></param>
		public void LoadReceipts(int iJournalID)
		{
		 DG.DB.Results rs=null;

		 // Fetches two result sets in one batch: receipts ordered by DetailID, then all of their
		 // distributions.
		 DG.DB.SQLString ss = new DG.DB.SQLString();
		 ss.Append("SELECT * FROM CBJournalReceipts ");
		 ss.Append( " WHERE JournalID = [@JournalID] " );
		 ss.Append( " ORDER BY DetailID " );
		 ss.Append("\r\n");
		 ss.Append("SELECT * FROM CBJournalReceiptDistributions ");
		 ss.Append(" WHERE JournalID = [@JournalID] ");
		 ss.addInt("@JournalID",iJournalID);

         // Cleared before the query, so a reload replaces lines rather than appending them, and a
         // query that returns false leaves the collection empty.
         Receipts.Clear();

		 if (DG.DB.Connection.ExecuteSQLStringWithRs(ss,out rs)) 
		 {
		   while (rs.HasMoreRecords())
		   {
            CoCBJournalReceipt r = new CoCBJournalReceipt();
             
			//Build our object
			r.ReceiptID = rs.FieldValueInt("ReceiptID");
			r.GLID = rs.FieldValueInt("GLID");
            // Only ReceiptID, GLID and Amount are read here; distributions are attached from the
            // second result set.
            r.Amount = (currency)rs.FieldValueDouble("Amount");
			this.Receipts.Add(r);
	
			r=null;
		    rs.MoveNext();
		   }

            rs.NextResults();
            while (rs.HasMoreRecords()) //rs 2
            {
                CoCBDistribution d = new CoCBDistribution();
                CoCBJournalReceipt r = new CoCBJournalReceipt();
                // Attaches each distribution by position: DetailID N goes to the Nth receipt
                // loaded above. Receipt DetailIDs must therefore run 1, 2, 3 and so on, with no
                // gaps, in that order.
                r = this.Receipts[(int)(rs.FieldValueInt("DetailID") - 1)];
                d.BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                d.Amount = rs.FieldValueCurrency("Amount");
                r.Distributions.Add(d);
                r = null;
                d = null;
                rs.MoveNext();
                
            }
		 }
		
         // Closed whether or not ExecuteSQLStringWithRs succeeded.
         DG.DB.Connection.CloseResults(rs);
		}

        /// <summary>
        /// Load Transfers.
        /// </summary>
        /// <param name="iJournalID"></param>
        public void LoadTransfers(int iJournalID)
        {
            DG.DB.Results rs = null;

            DG.DB.SQLString ss = new DG.DB.SQLString();
            ss.Append("SELECT * FROM CBJournalTransfers ");
            ss.Append(" WHERE JournalID = [@JournalID] ");
            ss.addInt("@JournalID", iJournalID);

            // Same replace-then-fill pattern as LoadReceipts.
            Transfers.Clear();

            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    CoCBJournalTransfer transfer = new CoCBJournalTransfer();

                    //Build our object
                    transfer.Description = rs.FieldValueString("Description");
                    transfer.GLID = rs.FieldValueInt("GLID");
                    transfer.BalanceSheetGroupID = rs.FieldValueID("BalanceSheetGroupID");
                    transfer.SourceBalanceSheetGroupID = rs.NZFieldValueID("SourceBalanceSheetGroupID");
                    // Stored intercompany IDs are loaded here, but validation overwrites them for
                    // any transfer whose two groups differ.
                    transfer.InterCompanyGLID = rs.NZFieldValueID("InterCompanyGLID");
                    transfer.SourceInterCompanyGLID = rs.NZFieldValueID("SourceInterCompanyGLID");
                    transfer.Amount = (currency)rs.FieldValueDouble("Amount");

                    this.Transfers.Add(transfer);

                    transfer = null;
                    rs.MoveNext();
                }
            }

            DG.DB.Connection.CloseResults(rs);
        }

        /// <summary>
        /// Load Details.
        /// </summary>
        /// <param name="iJournalID"></param>
        public void LoadDetails(int iJournalID)
        {
            DG.DB.Results rs = null;

            DG.DB.SQLString ss = new DG.DB.SQLString();
            ss.Append("SELECT * FROM CBJournalDetails ");
            ss.Append(" WHERE JournalID = [@JournalID] ");
            ss.addInt("@JournalID", iJournalID);

            Details.Clear();

            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    CoGLJournalDetail detail = new CoGLJournalDetail();

                    //Build our object
                    detail.Description = rs.FieldValueString("Description");
                    detail.GLID = rs.FieldValueInt("GLID");
                    detail.DeptID = rs.NZFieldValueInt("DeptID");
                    // The branch and division loaded here are what SetForVoid uses to re-derive
                    // the detail's balance sheet group.
                    detail.BranchID = rs.NZFieldValueInt("BranchID");
                    detail.DivisionID = rs.NZFieldValueInt("DivisionID");
                    // Validation compares this group with CashbookBalanceSheetGroupID to decide
                    // whether the detail needs intercompany accounts.
                    detail.BalanceSheetGroupID = rs.FieldValueID("BalanceSheetGroupID");
                    detail.Amount = (currency)rs.FieldValueDouble("Amount");

                    this.Details.Add(detail);

                    detail = null;
                    rs.MoveNext();
                }
            }

            DG.DB.Connection.CloseResults(rs);
        }




		#endregion

	}//class
}//namespace
