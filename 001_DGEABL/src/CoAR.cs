/*
 * Supports accounts receivable work by checking the user's rights through Core.CheckRights and
 * then passing the work to ARLists, ARLibrary or CoDBUtilities. Several steps are built in memory
 * and checked here before anything is saved. PostReceipt checks a receipt by its type before
 * posting it. WriteOffUncollectableInvoice reads a stored invoice and returns a reversing memo
 * that has not been posted. VoidReceipt builds negated copies of a receipt and of the receipts
 * applied to it, and posts them all in one call. The customer, category, price-level and
 * finance-charge collections are held in fields, and each property returns the same instance on
 * every read. Private recursive helpers follow ApplyToID links through ARInvoices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DG.DB;
using DG.Exceptions;
using DG.EA;

using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Provides methods that support accounts receivable.
	/// </summary>
	/// <remarks>
	/// <para>The CoAR class provides a collection of methods that a programmer may invoke 
	/// without first creating a specific instance of the class.</para>
	/// </remarks>
	[ProgId("CoAR_NET.CoAR")]
    public class CoAR
    {
        private const string ME_NAME = "CoAR";
        /// <summary>
        /// Created when the object is built, so Customers normally returns this instance. The
        /// QFinCharge getter also passes it to CoARQFinCharge.Init.
        /// </summary>
        private CoARCustomers _objCustomers = new CoARCustomers();
		private CoARPriceLevels _objPriceLevels = new CoARPriceLevels();
        private CoARCategories _objCategories = new CoARCategories();
        /// <summary>
        /// Stays null until the QFinCharge property is first read, which creates and initialises
        /// it.
        /// </summary>
        private CoARQFinCharge _objQFinCharge;
        /// <summary>
        /// Stays null until FinCharges() is first called. Every later call returns the same
        /// collection.
        /// </summary>
        private CoARFinCharges _objFinCharges;

        #region "Categories"

        /// <summary>
        /// <para>Returns a new category object.</para>
        /// </summary>
        /// <returns></returns>
        public CoARCategory CreateCategory()
        {
            return new CoARCategory();
        }
        #endregion

        #region "Customer Types"

        /// <summary>
        /// <para>Returns a new customer type object.</para>
        /// </summary>
        public CoARCustomerType CreateCustomerType()
        {
            return new CoARCustomerType();
        }
        
        #endregion

        #region "Customers"

        /// <summary>
        /// <para>Returns a new customer object.</para>
        /// </summary>
        /// <returns></returns>
        public CoARCustomer CreateCustomer()
        {
            // Creation is left to the customers collection rather than a plain constructor, unlike
            // the other Create methods here.
            return _objCustomers.Create();
        }
        /// <summary>
        /// <para>Saves the specified customer.</para>
        /// </summary>
		public void UpdateCustomer(int lCustomerID, CoARCustomer c)
		{
			// Saving is left entirely to the customer object's own Save.
			c.Save();
		}
		/// <summary>
		/// <para>Sets the on-hold status for a customer.</para>
		/// </summary>
		/// <param name="lCustomerID"></param>
		/// <param name="bStatus"></param>
		public void SetCustomerHoldStatus(int lCustomerID, bool bStatus)
		{
			// The update-rights check comes before the list call, so the status is only changed
			// after the check has passed.
			DG.DB.Utils.Core.CheckRights("ARCustomers", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_update);

			ARLists.AR_SetCustomerHoldStatus(lCustomerID, bStatus);
		}

		/// <summary>
		/// <para>Sets the enabled status for a customer.</para>
		/// </summary>
		/// <param name="lCustomerID"></param>
		/// <param name="bStatus"></param>
		public void SetCustomerActiveStatus(int lCustomerID, bool bStatus)
		{
			// Same guard as the hold status: update rights on ARCustomers are checked first.
			DG.DB.Utils.Core.CheckRights("ARCustomers", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_update);

			ARLists.AR_SetCustomerActiveStatus(lCustomerID, bStatus);
		}
		/// <summary>
		/// <para>Deletes the specified customer.</para>
		/// </summary>
		/// <remarks>
		/// <para>Only users with the ARCustomers/delete right can successfully invoke this method.</para>
		/// </remarks>
		public void DeleteCustomer(int lCustomerID)
        {
            // Deleting needs the delete right rather than update, which the other customer changes
            // use.
            DG.DB.Utils.Core.CheckRights("ARCustomers", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_delete);

            ARLists.AR_DeleteCustomer(lCustomerID);
        }
        /// <summary>
        /// <para>Determines if credit is available for the specified customer.</para>
        /// </summary>
        public bool CreditCheck(int lCustomerID, currency cAmount)
        {
            // The yes/no answer comes entirely from ARLists.AR_CreditCheck for this customer and
            // amount.
            return ARLists.AR_CreditCheck(lCustomerID, (currency)cAmount);
        }
		/// <summary>
		/// <para>Returns a fiscal postable period.</para>
		/// </summary>
		public CoGLPeriod GetPostPeriod()
		{
            // Asks for the period that belongs to the AR module, so each module keeps its own
            // postable period.
            return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR);
		}
        /// <summary>
        /// <para>Returns a new invoice object.</para>
        /// </summary>
        /// <returns></returns>
        public CoARInvoice CreateInvoice()
        {
            return new CoARInvoice();
        }

        /// <summary>
        /// <para>Returns a tax details instance for a posted AR invoice.</para>
        /// </summary>
        /// <param name="lInvoiceID"></param>
        public CoShTaxDetails GetInvoiceTaxDetails(int lInvoiceID)
        {
            return ARLibrary.AR_GetInvoiceTaxDetails(lInvoiceID);
        }
        #endregion

        #region "Receipts"

        /// <summary>
        /// <para>Returns a new receipt object.</para>
        /// </summary>
        /// <returns></returns>
        public CoARReceipt CreateReceipt()
        {
            return new CoARReceipt();
        }

        /// <summary>
        /// <para>Returns a new receipts collection.</para>
        /// </summary>
        /// <remarks>
        /// <para>A new instance of the class is returned for each method invocation.</para>
        /// </remarks>
        /// <returns></returns>
        public CoARReceipts CreateReceipts()
        {
            return new CoARReceipts();
        }

        /// <summary>
		/// <para>Validates and posts a receipt transaction.</para>
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public int PostReceipt(CoARReceipt r)
		{
			CoARReceipts oReceipts = null;

			// The receipt type chooses the right to check. "R", "AD" and "AI" need add rights on
			// ARReceipts, and "P" needs add rights on ARRefunds. Any other type, such as "X",
			// throws "'X' is not a valid receipt type." before any further checks.
			switch (r.ReceiptType)
			{
				case "R":
				case "AD":
				case "AI":
					DG.DB.Utils.Core.CheckRights("ARReceipts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_add);
					break;
				case "P":
                    DG.DB.Utils.Core.CheckRights("ARRefunds", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_add);
					break;
                default:
                    throw new System.ApplicationException("'" + r.ReceiptType + "' is not a valid receipt type.");
			}
			// The apply-deposit types must have a zero amount, a target in either AppliedID or
			// AppliedReceivablePayableID, and at least one detail line. The checks run in that
			// order, so the first rule that fails supplies the message.
			if (r.ReceiptType == "AD" || r.ReceiptType == "AI")
			{
				if (r.Amount != (currency)0)
				{
                    throw new InformationalException("An 'apply deposit' transaction requires a zero amount.");
				}
				if (r.AppliedID == 0 && r.AppliedReceivablePayableID == 0)
				{
                    throw new InformationalException("An 'apply deposit' transaction requires a receipt number.");
				}
				if (r.Details.Count == 0)
				{
                    throw new InformationalException("An 'apply deposit' transaction requires detail information.");
				}
			}
			// Only cash receipts of type "R" may carry a bank fee. For example, a "P" refund with
			// a fee of 5 is rejected here.
			if (r.ReceiptType != "R")
			{
				if (r.Fee != (currency)0)
				{
                    throw new InformationalException("Bank fees only allowed on cash receipt transactions.");
				}
			}
		    
			// The single receipt is put into a new collection because AR_PostReceipt takes a
			// collection. Its integer result is returned as it stands.
			oReceipts = CreateReceipts();
			oReceipts.Add(r);

			return ARLibrary.AR_PostReceipt(oReceipts);
		}

        /// <summary>
		/// <para>Closes the fiscal period for accounts receivable.</para>
		/// </summary>
		public void ClosePostPeriod()
		{
			// Closes the AR module's period through the same module enum that GetPostPeriod uses.
			CoDBUtilities.GL_ClosePeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR);
		}
        #endregion

        #region "Receivables Finance Charges"

        /// <summary>
        /// <para>Calculate finance charges.</para>
        /// </summary>
        public void CalcFinCharges(CoARQFinCharge objFinCharge, List<DG.Utils.ProgressIndicatorUtils.StepBatch> oCustomerIDRanges, IProgressIndicator oProgressListener)
        {
            // Calculating finance charges needs add rights on ARFinCharges. The customer ID ranges
            // and the progress listener are passed straight to ARLibrary.
            DG.DB.Utils.Core.CheckRights("ARFinCharges", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_add);

            ARLibrary.AR_CalcFinCharges(objFinCharge, oCustomerIDRanges, oProgressListener);
        }
        /// <summary>
        /// <para>returns the finance charges collection.</para>
        /// </summary>
        public CoARFinCharges FinCharges()
        {
            // Created lazily on first use. The same collection is then returned on every call.
            if( _objFinCharges == null )
            {
                _objFinCharges = new CoARFinCharges();
            }

            return _objFinCharges;
        }

        /// <summary>
        /// Built on first read and initialised with the Customers collection. Later reads reuse it,
        /// so Init runs only once for this CoAR instance.
        /// </summary>
        public CoARQFinCharge QFinCharge
        {
            get
            {
                if( _objQFinCharge == null )
                {

                    _objQFinCharge = new CoARQFinCharge();
                    _objQFinCharge.Init(Customers);
                }
                return _objQFinCharge;
            }
        }
        #endregion
        /// <summary>
        /// Returns the shared customers collection. A new one is created only if the field has been
        /// set back to null.
        /// </summary>
        public CoARCustomers Customers
        {
            get
            {
                if (_objCustomers == null)
                {
                    _objCustomers = new CoARCustomers();
                }
                return _objCustomers;
            }
        }
		/// <summary>
		/// Created together with the object. Every read returns the same collection.
		/// </summary>
		public CoARCategories Categories
		{
			get
			{
                return _objCategories;
			}
		}
		/// <summary>
		/// Created together with the object, with no lazy creation.
		/// </summary>
		public CoARPriceLevels PriceLevels
		{
			get
			{
				return _objPriceLevels;
			}
		}


        /// <summary>
        /// Accepts either a CoSOFulfill or a CoARInvoice. The document type is mapped to the screen
        /// name whose add right is checked at the end. If the document applies to another invoice,
        /// the bill-to customers of the two must match. Any other object type throws before the
        /// rights check.
        /// </summary>
        public void ValidateInvoiceForPosting( object objInvoice )
        {
            Results oResultsInvoice = null;
            String sSOScreenName = string.Empty;
            string sSQLString = string.Empty;

            if( objInvoice is CoSOFulfill )
            {
                string sDocType = ((CoSOFulfill)objInvoice).InvoiceType;
                // Sales order documents map to SO screens, for example "DM" to "SODebitMemos". An
                // unknown type throws an ApplicationException.
                switch( sDocType )
                {
                    case "I": 
                        sSOScreenName="SOInvoices";
                        break;
                    case "DM":
                        sSOScreenName="SODebitMemos";
                        break;
                    case "CM":
                        sSOScreenName="SOCreditMemos";
                        break;
                    default:
                        throw new System.ApplicationException("'" + ((CoSOFulfill)objInvoice).InvoiceType + "' is not a valid invoice type.");
                }

                // An ApplyToID of 0 means the document is not applied, so the check is skipped. If
                // the target row is not found, GetResults returns false and no comparison is made.
                // The results are closed in either case.
                if( ((CoSOFulfill)objInvoice).ApplyToID != 0)
                {
                    sSQLString = "SELECT BillToID FROM ARInvoices WHERE InvoiceID = " + Convert.ToString(((CoSOFulfill)objInvoice).ApplyToID);
                    if ( Connection.GetResults(sSQLString, out oResultsInvoice) )
                    {
                        if (oResultsInvoice.FieldValueInt("BillToID") != ((CoSOFulfill)objInvoice).BillToID)
                        {
                            throw new InformationalException( "The Bill To customers on the apply to invoice and this document are not the same.\r\nPlease reselect the apply to invoice.");
                        }
                    }
                    Connection.CloseResults( oResultsInvoice );
                }
            }
            else if( objInvoice is CoARInvoice )
            {
                // AR documents map to AR screens, for example "CM" to "ARCreditMemos", in the same
                // way as the SO branch.
                switch (((CoARInvoice)objInvoice).InvoiceType)
                {
                    case "I": 
                        sSOScreenName="ARInvoices";
                        break;
                    case "DM":
                        sSOScreenName="ARDebitMemos";
                        break;
                    case "CM":
                        sSOScreenName="ARCreditMemos";
                        break;
                    default:
                        throw new System.ApplicationException("'" + ((CoARInvoice)objInvoice).InvoiceType + "' is not a valid invoice type.");
                }
                if (((CoARInvoice)objInvoice).ApplyToID != 0)
                {
                    sSQLString = "SELECT BillToID FROM ARInvoices WHERE InvoiceID = " + Convert.ToString( ((CoARInvoice)objInvoice).ApplyToID );
                    if ( Connection.GetResults(sSQLString, out oResultsInvoice) )
                    {
                        if( oResultsInvoice.FieldValueInt("BillToID") != ((CoARInvoice)objInvoice).BillToID)
                        {
                            throw new InformationalException("The Bill To customers on the apply to invoice and this document are not the same.\r\nPlease reselect the apply to invoice.");
                        }
                    }
                    Connection.CloseResults( oResultsInvoice );
                }
            }
            else
            {
                // Neither known type matched, so the rights check below is never reached.
                throw new ApplicationException("Invalid invoice object type.");
            }

            // same security check as posting
			DG.DB.Utils.Core.CheckRights(sSOScreenName, DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_add);
        }


        /// <summary>
        /// Builds, but does not save, a memo that reverses the unpaid part of an invoice. Its
        /// amounts are negated and sent to the bad debt GL account and department read from the
        /// registry. The original's own detail lines and those of its adjustments are combined. The
        /// caller must post the returned invoice.
        /// </summary>
        public CoARInvoice WriteOffUncollectableInvoice(int lngInvoiceID)
        {
            CoARInvoice oInvoice = null;
            CoARInvoiceDetail oDetail = null;
            DG.DB.Results orsOldTrans = null;
            string sType = string.Empty;
            int lngOldGLID = 0;
            int lngOldDeptID = 0;
            string sOldGLAccount = string.Empty;
            string sOldGLAccountName = string.Empty;
            string sOldDeptNumber = string.Empty;
            string sOldDeptName = string.Empty;
            bool bProrata = false;
            double dblProrataAdj = 0;

            //-------------------------------------------------
            // Can't write off an invoice with a zero balance.

            if (Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + lngInvoiceID.ToString()) == 0)
            {
                throw new DG.Exceptions.InformationalException("Can't write off an invoice with a zero balance.");
            }
            //-------------------------------
            // Can't write off a voided inv.

            if (!Connection.GetSingleDBValueIsNull("VoidID", "ARInvoices", "InvoiceID = " + lngInvoiceID.ToString()))
            {
                throw new DG.Exceptions.InformationalException("Can't write off a voided invoice.");
            }

            //-------------------------------------------------------
            // A department is required depending on the config
            // setting.
            //
            //  WriteOff dept is stored in registry
            lngOldDeptID = System.Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.REG_SUBKEY_CB, "ARBadDebtDeptID"));
            // When the RequireDepartments config value is 1 and no bad debt department is set (ID
            // 0), the write-off stops before any invoice is built.
            if( System.Convert.ToDouble(Core.GetRegValue(Core.REG_CLASS_ENUM.HKEY_MACHINE_LOCAL, "Config", "RequireDepartments")) == 1 &&
                lngOldDeptID == 0)
            {
                throw new DG.Exceptions.InformationalException("Bad debt department is required and can be set under 'Tools|Options|Accounts Receivable.'");
            }

            // The memo object is created only after both guard checks have passed.
            oInvoice = new CoARInvoice();

            //------------------
            // Set GL Account.

            lngOldGLID = System.Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.REG_SUBKEY_CB, "ARBadDebtGLID"));
            // The account number and name are looked up only for a positive ID. Otherwise they
            // stay empty strings on every detail line.
            if (lngOldGLID > 0)
            {
                if (Connection.GetResults("SELECT AccountNumber, AccountName FROM GLAccounts WHERE AccountID = " + lngOldGLID.ToString(), out orsOldTrans))
                {
                    sOldGLAccount = orsOldTrans.FieldValueString("AccountNumber");
                    sOldGLAccountName = orsOldTrans.FieldValueString("AccountName");
                }
                Connection.CloseResults(orsOldTrans);
            }

            //------------------
            // Set Department.

            if (lngOldDeptID > 0)
            {
                // Same pattern for the department: with no department set, the number and name
                // stay empty.
                if (Connection.GetResults("SELECT DeptNumber, DeptName FROM GLDepts WHERE DeptID = " + lngOldDeptID.ToString(), out orsOldTrans))
                {
                    sOldDeptNumber = orsOldTrans.FieldValueString("DeptNumber");
                    sOldDeptName = orsOldTrans.FieldValueString("DeptName");
                }
                Connection.CloseResults(orsOldTrans);
            }

            //------------------
            // Set Master Info.

            if (Connection.GetResults("SELECT * FROM ARInvoices WHERE InvoiceID = " + lngInvoiceID.ToString(), out orsOldTrans))
            {
                // The memo applies against the original invoice and keeps its bill-to and
                // customer.
                oInvoice.ApplyToID = orsOldTrans.FieldValueInt("InvoiceID");
                oInvoice.BillToID = orsOldTrans.FieldValueInt("BillToID");
                oInvoice.CustomerID = orsOldTrans.FieldValueInt("CustomerID");

                // The memo type is the opposite of the original. An invoice or debit memo is
                // reversed by a credit memo ("CM"), and a credit memo is reversed by a debit memo
                // ("DM"). A type not listed leaves sType empty and InvoiceType unset.
                switch (orsOldTrans.FieldValueString("Type").Trim())
                {
                    case "I":
                        sType = "invoice";
                        oInvoice.InvoiceType = "CM";
                        break;
                    case "DM":
                        sType = "debit memo";
                        oInvoice.InvoiceType = "CM";
                        break;
                    case "CM":
                        sType = "credit memo";
                        oInvoice.InvoiceType = "DM";
                        break;
                }

                oInvoice.Module = "A/R";  
                oInvoice.Description = "Write off " + sType + " " + orsOldTrans.FieldValueString("InvoiceNumber") + " as uncollectable";
                // Discount, freight and the detail lines all post to the bad debt account, not to
                // the original accounts.
                oInvoice.DiscountGLID = lngOldGLID; 

                oInvoice.DiscountDeptID = orsOldTrans.NZFieldValueInt("DiscountDeptID");

                oInvoice.DiscountRate = orsOldTrans.FieldValueDouble("DiscountRate");

                // Both the transaction date and the due date are the server's current date.
                oInvoice.TransDate = General.GetServerDate();
                oInvoice.DueDate = oInvoice.TransDate;

                // Freight is negated, for example 30 becomes -30. The freight adjustments below
                // are then taken from this value.
                oInvoice.Freight = (currency)( -(orsOldTrans.FieldValueDouble("Freight")) );
                oInvoice.FreightGLID = lngOldGLID; 

                oInvoice.FreightDeptID = orsOldTrans.NZFieldValueInt("FreightDeptID"); 

                oInvoice.GLID = orsOldTrans.FieldValueInt("GLID");
                // The literal "(Next)" is used as the number, as VoidReceipt does for receipts.
                oInvoice.InvoiceNumber = "(Next)";
                oInvoice.MailToAddress = orsOldTrans.FieldValueString("MailToAddress");
                oInvoice.MailToCity = orsOldTrans.FieldValueString("MailToCity");
                oInvoice.MailToCountry = orsOldTrans.FieldValueString("MailToCountry");
                oInvoice.MailToName = orsOldTrans.FieldValueString("MailToName");
                oInvoice.MailToState = orsOldTrans.FieldValueString("MailToState");
                oInvoice.MailToZip = orsOldTrans.FieldValueString("MailToZip");

                oInvoice.SalesRepID = orsOldTrans.NZFieldValueInt("SalesRepID"); 

                oInvoice.ShipToAddress = orsOldTrans.FieldValueString("ShipToAddress");
                oInvoice.ShipToCity = orsOldTrans.FieldValueString("ShipToCity");
                oInvoice.ShipToCountry = orsOldTrans.FieldValueString("ShipToCountry");
                oInvoice.ShipToName = orsOldTrans.FieldValueString("ShipToName");
                oInvoice.ShipToState = orsOldTrans.FieldValueString("ShipToState");
                oInvoice.ShipToZip = orsOldTrans.FieldValueString("ShipToZip");
                oInvoice.LocationID = orsOldTrans.NZFieldValueInt("LocationID");
                oInvoice.TaxCodeID = orsOldTrans.NZFieldValueInt("TaxCodeID"); 
                oInvoice.Taxable = orsOldTrans.FieldValueBool("Taxable");

                oInvoice.TaxExemptCodeID = orsOldTrans.NZFieldValueInt("TaxExemptCodeID"); 

                oInvoice.TermDiscountDate = Basic.DateNull;

                oInvoice.BranchID = orsOldTrans.FieldValueInt("BranchID");
                oInvoice.ARBranchID = orsOldTrans.FieldValueInt("ARBranchID");
                // When Due and AdjTotal differ, the write-off is prorated by Due/AdjTotal. For
                // example, Due 250 and AdjTotal 1000 give a ratio of 0.25. The ratio is kept for
                // the freight and for each detail amount.
                if( orsOldTrans.FieldValue("Due") != orsOldTrans.FieldValue("AdjTotal") )
                {
                    bProrata = true;
                    dblProrataAdj = orsOldTrans.FieldValueDouble("Due") / orsOldTrans.FieldValueDouble("AdjTotal");
                }
            }
            Connection.CloseResults(orsOldTrans);

            //---------------------
            // Handle freight adjs.

            if (Connection.GetResults("SELECT FreightAdj = ISNULL(SUM(Freight),0) FROM ARInvoices WHERE MasterInvoiceID = " + lngInvoiceID.ToString(), out orsOldTrans))
            {
                // Subtracts the summed freight of invoices whose MasterInvoiceID is this invoice,
                // with ISNULL giving 0 when there are none. For example, -30 minus a summed
                // adjustment of -10 gives -20.
                oInvoice.Freight -= ((currency)(orsOldTrans.FieldValueDouble("FreightAdj")));
            }
            Connection.CloseResults(orsOldTrans);

            if( bProrata )
            {
                // Prorating is applied after the adjustments are netted and then rounded to
                // currency. For example, -20 times 0.25 gives -5.
                oInvoice.Freight= Numeric.RoundCurrency((currency)((double)oInvoice.Freight * dblProrataAdj));
            }
            //----------------
            // Handle details.

            if (Connection.GetResults("SELECT NetAmount = SUM(Amount), DivisionID, BranchID, TaxFlag, TaxFlagID, TaxCodeID, Taxable, TaxExemptCodeID FROM ARInvoiceDetails WHERE InvoiceID IN ( SELECT InvoiceID FROM ARInvoices WHERE InvoiceID = " + lngInvoiceID.ToString() + " OR MasterInvoiceID = " + lngInvoiceID.ToString() + ") GROUP BY TaxFlag, TaxFlagID, TaxCodeID, Taxable, TaxExemptCodeID, DivisionID, BranchID", out orsOldTrans))
            {
                // Each row is one group of detail amounts from the original and its child
                // invoices, grouped by tax settings, division and branch. Each group becomes one
                // write-off detail.
                while (orsOldTrans.HasMoreRecords())
                {
                    oDetail = new CoARInvoiceDetail(); 

                    oDetail.GLID = lngOldGLID;
                    oDetail.DeptID = lngOldDeptID;
                    oDetail.DeptName = sOldDeptName;
                    oDetail.DeptNumber = sOldDeptNumber;
                    // The net amount is negated, so a group of 600 becomes -600. With a ratio of
                    // 0.25 it is then rounded to -150.
                    oDetail.Amount = (currency)(-(orsOldTrans.FieldValueDouble("NetAmount")));

                    if( bProrata )
                    {
                        oDetail.Amount = Numeric.RoundCurrency((currency)((double)oDetail.Amount * dblProrataAdj));
                    }
                    oDetail.BranchID = orsOldTrans.FieldValueInt("BranchID");
                    oDetail.DivisionID = orsOldTrans.FieldValueInt("DivisionID");
                    // The balance sheet group is looked up from the detail's branch and division,
                    // which are set on the lines just above.
                    oDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oDetail.BranchID, oDetail.DivisionID, "WriteOffUncollectableInvoice");

                    oDetail.TaxFlagID = orsOldTrans.NZFieldValueInt("TaxFlagID");
                    oDetail.TaxFlag = orsOldTrans.FieldValueInt("TaxFlag");
                    oDetail.TaxCodeID = orsOldTrans.NZFieldValueInt("TaxCodeID");
                    oDetail.Taxable = orsOldTrans.FieldValueBool("Taxable");
                    oDetail.TaxExemptCodeID = orsOldTrans.NZFieldValueInt("TaxExemptCodeID");
                    oDetail.AcctName = sOldGLAccountName;
                    oDetail.AcctNumber = sOldGLAccount;

                    // The description names the tax flag by looking its ID up in the client
                    // registry cache.
                    oDetail.Description = "Write off items taxed as : " + CoDBUtilities.ClientRegistry.TaxFlagsCache.GetTaxFlagNameByID(oDetail.TaxFlagID);

                    oInvoice.Details.Add(oDetail);
                    oDetail = null;
                    orsOldTrans.MoveNext();
                }
            }
            Connection.CloseResults(orsOldTrans);

            // Returned unsaved, so nothing in the database changes until the caller posts it.
            return oInvoice;
        }


		/// <summary>
		/// Voids a receipt by posting reversing copies of it and of every receipt applied to it
		/// that is neither voided nor itself a reversal. Each copy has negated amounts, subtype
		/// "Rev" and a VoidingID pointing at the receipt it reverses. Receipts tied to a lease
		/// amortization may only be voided when they are the latest one for that lease. A card
		/// charge is voided only when requested, and only for the receipt named by lngReceiptID.
		/// </summary>
		public int VoidReceipt(int lngReceiptID, int lngPeriod, bool bVoidCCTrans, DateTime dtVoidDate )
		{
			int lngReceiptsVoidID = 0;
			CoARReceipt oReceipt = null;
			CoShDepositDetail oDetail = null;
			Results orsDetail = null;
			Results orsReceipt = null;
			Results orsReceipts = null;
			CoARReceipts oReceipts = null;
			Results orsLease = null;
            string sSql = string.Empty;
			int lngOldLeaseAmort = 0;
            string sCustInfo = string.Empty;
            CoARAPReceivablePayable oNewARAPRP = null;

            // Voiding needs delete rights on ARReceipts, and the check runs before any query.
            DG.DB.Utils.Core.CheckRights("ARReceipts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_delete);

			//--------------------------
			// Check for lease web link

			sSql = "SELECT LinkID ";
            sSql = sSql + "FROM SCLeaseAmortizations ";
			sSql = sSql + "Where ReceiptID = " + lngReceiptID.ToString();
			
            // Finds the lease link, if any, for this receipt. The latest amortization under that
            // link with a receipt, ordered by [Order], must be this receipt. Otherwise an
            // InformationalException stops the void. The matching amortization ID is kept so its
            // receipt link can be cleared after posting.
            if (Connection.GetResults(sSql, out orsLease))
			{
				//only if link is real
                sSql = "SELECT TOP 1 LeaseAmortizationID, ReceiptID ";
                sSql = sSql + "FROM SCLeaseAmortizations ";
  				sSql = sSql + "Where LinkID = " + orsLease.FieldValueInt("LinkID").ToString() + " AND ReceiptID IS NOT NULL ";
                sSql = sSql + " ORDER BY [Order] DESC";

                // The first result set is closed before orsLease is reused for the second query.
                Connection.CloseResults(orsLease);

				if (Connection.GetResults(sSql, out orsLease))
				{
					if (orsLease.FieldValueInt("ReceiptID") == lngReceiptID)
					{
						lngOldLeaseAmort = orsLease.FieldValueInt("LeaseAmortizationID");
					}
					else
					{
						lngOldLeaseAmort = 0;
                        throw new DG.Exceptions.InformationalException("This reciept has been applied to a lease amortization.  You can only void the most recent reciept.");
					}
				}

			}

            Connection.CloseResults(orsLease);
            
            oReceipts = CreateReceipts();

            string sSQLStmt = string.Empty;

			// Selects the receipt itself and the receipts whose AppliedID points at it. Voided
			// rows and earlier reversal rows ("Rev") are left out. The rows are ordered by
			// ReceiptID, and that order decides which receivable/payable the "AD" rows receive
			// below.
			sSQLStmt = "SELECT ReceiptID " + 
                    "FROM ARReceipts " + 
                    "WHERE (AppliedID = " + lngReceiptID.ToString() + " OR ReceiptID = " + lngReceiptID.ToString() + ") " + 
                        "AND VoidID IS NULL " + 
                        "AND SubType <> 'Rev' " + 
                    "ORDER BY ReceiptID";

            if (Connection.GetResults(sSQLStmt, out orsReceipts))
			{
				while (orsReceipts.HasMoreRecords())
				{
			        oReceipt = oReceipts.Create();

                    sSQLStmt = "SELECT Type, TransactionTypeID, CustomerID, BranchID, Date, DatePeriod, Period, Method, CheckNumber, CheckDate, CardNumber, CardExpDate, ChargeAccountInfo, EFTReference, GLID, Amount, UnappliedGLID, FeeGLID, FeeDeptID, Fee, AppliedID, AppliedReceivablePayableID, VoidID, ReceiptNumber, Description, ReceivablePayableID, DivisionID, BalanceSheetGroupID FROM ARReceipts WHERE ReceiptID = " + orsReceipts.FieldValueInt("ReceiptID").ToString();
			        if (Connection.GetResults(sSQLStmt, out orsReceipt))
					{
				        oReceipt.ReceiptNumber = "(Next)";
				        oReceipt.ReceiptType = orsReceipt.FieldValueString("Type").Trim();
				        oReceipt.ReceiptSubType = "Rev";
                        oReceipt.TransactionTypeID = orsReceipt.FieldValueInt("TransactionTypeID"); 
				        oReceipt.CustomerID = orsReceipt.FieldValueInt("CustomerID");
				        oReceipt.TransDate = dtVoidDate;
						// The date period is built from the AR post period and the void date. A
						// positive lngPeriod overrides the derived posting period, and 0 or less
						// falls back to GL_MakePostPeriod.
						oReceipt.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(GetPostPeriod(), dtVoidDate); 
						if (lngPeriod > 0) 
                        {
							oReceipt.Period = lngPeriod;
						}
						else 
                        {
							oReceipt.Period = GLLibrary.GL_MakePostPeriod(GetPostPeriod(), oReceipt.DatePeriod);
						}
				        oReceipt.Method = orsReceipt.FieldValueString("Method");

				        oReceipt.CheckNumber = orsReceipt.NZFieldValueString("CheckNumber"); 

				        oReceipt.CheckDate = orsReceipt.NZFieldValueDateTime("CheckDate"); 
				        oReceipt.CardNumber = orsReceipt.FieldValueString("CardNumber");
				        oReceipt.CardExpDate = orsReceipt.NZFieldValueDateTime("CardExpDate"); 
				        oReceipt.ChargeAccountInfo = orsReceipt.FieldValueString("ChargeAccountInfo");
						// Charge account details are loaded only when the stored charge
						// information is non-empty. They are then pointed at a new AR receipt
						// transaction destination.
						if (oReceipt.ChargeAccountInfo.Length > 0) 
                        {
							oReceipt.LoadChargeAccountInfo(lngReceiptID);
                            oReceipt.ChargeAccount.SetNewChargeAccountDest((int)CoARChargeAccount.enumChargeAccountDestType.cadtARReceiptTransaction, true);
						}
				        oReceipt.EFTReference = orsReceipt.FieldValueString("EFTReference");
				        oReceipt.GLID = orsReceipt.FieldValueInt("GLID");
				        // Amounts are negated so that posting reverses the original, for example
				        // 125.00 becomes -125.00. The fee is negated the same way.
				        oReceipt.Amount = (currency)(-(orsReceipt.FieldValueDouble("Amount")));
				        oReceipt.UnappliedGLID = orsReceipt.FieldValueInt("UnappliedGLID");
				        oReceipt.FeeGLID = orsReceipt.NZFieldValueInt("FeeGLID"); 
				        oReceipt.FeeDeptID = orsReceipt.NZFieldValueInt("FeeDeptID"); 
				        oReceipt.Fee = (currency)(-(orsReceipt.FieldValueDouble("Fee")));
				        oReceipt.AppliedID = orsReceipt.NZFieldValueInt("AppliedID"); 
				        oReceipt.AppliedReceivablePayableID = orsReceipt.NZFieldValueInt("AppliedReceivablePayableID"); 
				        oReceipt.Description = orsReceipt.NZFieldValueString("Description"); 
				        // VoidingID records which receipt this reversal voids, taken from the
				        // outer row.
				        oReceipt.VoidingID = orsReceipts.FieldValueInt("ReceiptID");

                        oReceipt.BranchID = orsReceipt.NZFieldValueInt("BranchID"); 
                        oReceipt.DivisionID = orsReceipt.NZFieldValueInt("DivisionID"); 
                        oReceipt.BalanceSheetGroupID = orsReceipt.NZFieldValueInt("BalanceSheetGroupID"); 
				        
				        // The card charge is voided only when bVoidCCTrans is set and this row is
				        // the receipt being voided, not an applied one. The absolute amount is
				        // sent with "V". If it fails, the open results are closed and the
				        // exception is thrown before anything is posted.
				        if (bVoidCCTrans && lngReceiptID == orsReceipts.FieldValueInt("ReceiptID"))
                        {
                            sCustInfo = Connection.GetSingleDBValueString("CustomerNumber + ' - ' + CustomerName", "ARCustomers", "CustomerID = " + oReceipt.CustomerID.ToString());
                            oReceipt.LoadChargeAccountInfo(orsReceipts.FieldValueInt("ReceiptID"));
					        oReceipt.ChargeAccount.TransactionNumber = oReceipt.EFTReference;
					        if (! oReceipt.ChargeAccount.ProcessCharge((currency)(System.Math.Abs((double)oReceipt.Amount)), "V", sCustInfo))
					        {
								Connection.CloseResults(orsReceipts);
								Connection.CloseResults(orsReceipt);
								Connection.CloseResults(orsDetail);
                                throw new DG.Exceptions.InformationalException("Error processing credit transaction.  Error: " + oReceipt.ChargeAccount.ResultCode.ToString() + "\r\n" + oReceipt.ChargeAccount.ResultDescription);
					        }
					        // The transaction number returned by the void replaces the EFT
					        // reference on the reversal.
					        oReceipt.EFTReference = oReceipt.ChargeAccount.TransactionNumber;
				        }
                    }

					// The original's receivable/payable is loaded, and its master becomes the
					// applied target of the reversal.
					oReceipt.ReceivablePayable.Load(orsReceipt.FieldValueInt("ReceivablePayableID"),CoARAPReceivablePayable.enumBaseTypeID.btARReceipt);
					oReceipt.ReceivablePayableID = orsReceipt.FieldValueInt("ReceivablePayableID");
					oReceipt.AppliedReceivablePayableID = oReceipt.ReceivablePayable.MasterReceivablePayableID;

					// Refunds ("P") and EFT cash receipts take the cashbook balance sheet group
					// from the CBAccounts row for the receipt's GLID.
					if (oReceipt.ReceiptType == "P" || (oReceipt.ReceiptType == "R" && oReceipt.Method.Trim() == "EFT") )
					{
						oReceipt.CashbookBalanceSheetGroupID = Connection.GetSingleDBValueNZInt("BalanceSheetGroupID", "CBAccounts", "AccountID = " + oReceipt.GLID.ToString());
						oReceipt.ReceivablePayable.CashbookBalanceSheetGroupID = oReceipt.CashbookBalanceSheetGroupID;
					}

					// For rows other than "AD", the open amount is distributed to the master's
					// unapplied distribution and the master link is cleared. The object is then
					// remembered in oNewARAPRP. Each later "AD" row is passed the last remembered
					// object, which is null if no earlier row in ReceiptID order was non-"AD".
					if (oReceipt.ReceiptType != "AD")
					{
						oReceipt.ReceivablePayable.SetForVoid(true, false);
						oReceipt.ReceivablePayable.OnVoidDistributeOpenAmountToMasterUnappliedDistAndEnsureLink(oReceipt.AppliedReceivablePayableID, oReceipt.UnappliedGLID, false);
				        // clear MasterReceivablePayableID since the receipt is added as a void, which links on void if a master exists
				        oReceipt.ReceivablePayable.MasterReceivablePayableID = Basic.IDNull; 
						oNewARAPRP = oReceipt.ReceivablePayable; 
					}
					else
						oReceipt.ReceivablePayable.SetForVoid(true, oNewARAPRP);

					// The reversal is given no receivable/payable ID and a zero open amount.
					oReceipt.ReceivablePayableID = Basic.IDNull;
					oReceipt.ReceivablePayable.OpenAmount = 0;
					Connection.CloseResults(orsReceipt);

                    sSQLStmt = "SELECT * FROM ARReceiptDetails WHERE ReceiptID = " + orsReceipts.FieldValueInt("ReceiptID");

                    if (Connection.GetResults(sSQLStmt, out orsDetail))
					{
						// Detail lines are rebuilt from the stored rows. A row with an InvoiceID
						// applies to an invoice. Otherwise the row applies to the receipt in
						// ApplyToReceiptID, with the receipt base type.
						oReceipt.Details.Clear();
						while (orsDetail.HasMoreRecords())
						{
							oDetail = oReceipt.CreateDepositDetail();
		                    oDetail.ApplyToID = orsDetail.NZFieldValueInt("InvoiceID");
							oDetail.ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btARInvoice;
							if (oDetail.ApplyToID == Basic.IDNull)
							{
								oDetail.ApplyToID = orsDetail.NZFieldValueInt("ApplyToReceiptID");
								oDetail.ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btARReceipt;
							}
		                    oDetail.TermDiscountGLID = orsDetail.NZFieldValueInt("TermDiscountGLID");
		                    oDetail.TermDiscountDeptID = orsDetail.NZFieldValueInt("TermDiscountDeptID");
		                    // The term discount and the detail amount are both negated, to mirror
		                    // the header amounts.
		                    oDetail.TermDiscount = (currency)( -(orsDetail.FieldValueDouble("TermDiscount")) );
		                    oDetail.GLID = orsDetail.FieldValueInt("GLID");
		                    oDetail.Amount = (currency)( -(orsDetail.FieldValueDouble("Amount")) );
							oReceipt.Details.Add(oDetail);
							oDetail = null;
							orsDetail.MoveNext();
						}
					}
					Connection.CloseResults(orsDetail);

			        oReceipts.Add(oReceipt);
					orsReceipts.MoveNext();
				}
			}
			Connection.CloseResults(orsReceipts);

			// All reversals are posted in one call along with the original receipt ID, and the
			// result of that call is returned.
			lngReceiptsVoidID = ARLibrary.AR_PostReceipt(oReceipts, lngReceiptID);

			// The lease amortization's receipt link is cleared only after the post has returned.
			if (lngOldLeaseAmort != 0)
			{
                sSQLStmt = " UPDATE SCLeaseAmortizations SET ReceiptID = NULL " +
                                "WHERE LeaseAmortizationID = " + lngOldLeaseAmort.ToString();
                Connection.Execute(sSQLStmt);
			}

			return lngReceiptsVoidID;
		}
		/// <summary>
		/// Overload that never voids a card charge.
		/// </summary>
		public int VoidReceipt(int lngReceiptID, int lngPeriod, DateTime dtVoidDate)
		{
            return VoidReceipt( lngReceiptID, lngPeriod, false, dtVoidDate);
		}


        #region "Webinvoice"

        /// <summary>
        /// Adds this memo's Total to the recursive totals of every invoice whose ApplyToID is this
        /// memo. For example, a memo with Total 100 and two children with totals -30 and -20 and no
        /// further children gives 50.
        /// </summary>
        private currency GetApplied(int lngMemoID)
        {
            currency cAmt = (currency)0;
            Results orsApplied = null;

            if (Connection.GetResults("SELECT InvoiceID FROM ARInvoices WHERE ApplyToID = " + lngMemoID.ToString(), out orsApplied))
            {
                while (orsApplied.HasMoreRecords())
                {
                    cAmt += GetApplied(orsApplied.FieldValueInt("InvoiceID"));
                    orsApplied.MoveNext();
                }
            }
            Connection.CloseResults(orsApplied);

            cAmt = (currency)((double)cAmt + Connection.GetSingleDBValueDouble("Total", "ARInvoices", "InvoiceID = " + lngMemoID.ToString()));

            return cAmt;
        }


        /// <summary>
        /// Returns true when lngApplyToID equals the memo or appears anywhere in the tree of
        /// invoices applied to it. For example, with memo 5, child 7 and grandchild 9, an apply-to
        /// of 9 is found through the recursive call on 7. Scanning stops at the first match.
        /// </summary>
        private bool CircularReference(int lngMemoID, int lngApplyToID)
        {
            bool bCircularReference = false;
            Results orsChildInv = null;

            bCircularReference = (lngMemoID == lngApplyToID);
            if (!bCircularReference)
            {
                if (Connection.GetResults("SELECT InvoiceID FROM ARInvoices WHERE ApplyToID = " + lngMemoID.ToString(), out orsChildInv))
                {
                    while (orsChildInv.HasMoreRecords() && !bCircularReference)
                    {
                        bCircularReference = bCircularReference || (orsChildInv.FieldValueInt("InvoiceID") == lngApplyToID);

                        if (!bCircularReference)
                        {
                            bCircularReference = bCircularReference || CircularReference(orsChildInv.FieldValueInt("InvoiceID"), lngApplyToID);
                        }

                        orsChildInv.MoveNext();
                    }
                }
                Connection.CloseResults(orsChildInv);
            }
            return bCircularReference;
        }


        /// <summary>
        /// Goes depth first through the invoices applied to lngMemoID, handling the children before
        /// the parent. Every node except lngStartMemoID gets its MasterInvoiceID set. For example,
        /// starting at 5 with child 7 and grandchild 9, rows 9 and then 7 are updated and 5 is not.
        /// </summary>
        private void UpdateAppliedMasterInvoiceID(int lngStartMemoID, int lngMemoID, int lngMasterInvoiceID)
        {
            Results orsChildInv = null;

            if (Connection.GetResults("SELECT InvoiceID FROM ARInvoices WHERE ApplyToID = " + lngMemoID.ToString(), out orsChildInv))
            {
                while (orsChildInv.HasMoreRecords())
                {
                    UpdateAppliedMasterInvoiceID(lngStartMemoID, orsChildInv.FieldValueInt("InvoiceID"), lngMasterInvoiceID);
                    orsChildInv.MoveNext();
                }
            }
            Connection.CloseResults(orsChildInv);

            if (lngMemoID != lngStartMemoID)
            {
                Connection.Execute("UPDATE ARInvoices SET MasterInvoiceID = " + lngMasterInvoiceID.ToString() + " WHERE InvoiceID = " + lngMemoID.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Builds the query that lists open invoices, with Due not 0, along with the customer,
        /// bill-to, branch and an optional term. When bNoResults is true, WHERE InvoiceID = -1
        /// returns the same columns with no rows.
        /// </summary>
        public static string GetQuery(bool bNoResults)
        {
            System.Text.StringBuilder sbSaleInvoices = new System.Text.StringBuilder(); ;

            sbSaleInvoices.Append("SELECT InvoiceNumber = i.InvoiceNumber, i.Date, DueDate = i.DueDate, ");
            sbSaleInvoices.Append("CustomerNumber = c.CustomerNumber, BillToCustomerNumber = bc.CustomerNumber, t.Term, i.Description, Due = i.Due, Branch = br.BranchNumber ");
            sbSaleInvoices.Append("FROM ARInvoices i ");

            sbSaleInvoices.Append("     INNER JOIN ARCustomers c ON c.CustomerID = i.CustomerID AND i.Due <> 0");
            sbSaleInvoices.Append("     INNER JOIN ARCustomers bc ON bc.CustomerID = i.BillToID AND i.Due <> 0");
            sbSaleInvoices.Append("     INNER JOIN GLBranches  br ON br.BranchID = i.BranchID");
            sbSaleInvoices.Append("     LEFT JOIN ShTerms t ON t.TermID = i.TermID");

            if (bNoResults)
                sbSaleInvoices.Append(" WHERE i.InvoiceID = -1 ");
            sbSaleInvoices.Append(" ORDER BY i.InvoiceNumber, i.Date, c.CustomerNumber ");

            return sbSaleInvoices.ToString();
        }

        /// <summary>
        /// Looks up the ID using a named parameter rather than building the value into the string.
        /// Basic.IDNull is returned when no row matches.
        /// </summary>
        public static int GetChargeMethodIDForNumber(string ChargeMethod)
        {

            Results rs = null;
            try
            {
                SQLString SQL = new SQLString();

                SQL.Append(" SELECT ChargeMethodID FROM ARChargeMethods WHERE ChargeMethod = [@ChargeMethod] ");
                SQL.addString("@ChargeMethod", ChargeMethod);

                if (Connection.ExecuteSQLStringWithRs(SQL, out rs))
                    return rs.FieldValueInt("ChargeMethodID");

                return Basic.IDNull;
            }
            finally
            {
                // Runs on the return paths and also when an exception is thrown.
                Connection.CloseResults(rs);
            }
        }
    }
}
