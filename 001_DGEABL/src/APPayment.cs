/*
 * Holds one payment header with its deposit detail lines in Details and turns them into
 * distributions and applications on a receivable/payable object.
 * PopulateReceivablePayableDistributions drives this work, choosing a path by PaymentType. It can
 * pool each detail's application distributions into matching header distributions. For an "AI"
 * memo unapply it spreads them over the master's distributions in up to six passes and adds a
 * reversing header application; for other "AI" payments it links everything to one new unapplied
 * distribution. A leftover Unapplied amount then becomes its own distribution, and
 * SetTransactionType maps the type codes to a numeric TransactionTypeID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using privilix.mivonex.common;
using static DG.DB.Utils.Basic;
using static DG.DB.Utils.Core;
using static DG.Utils.Consts;

namespace DG.EA.BL
{
    /// <summary>
    /// Exposed under a COM ProgId; holds the payment data and runs the distribution-building steps
    /// that read and fill ReceivablePayable.
    /// </summary>
    [ProgId("CoAPPayment_NET.CoAPPayment")]
    public class CoAPPayment : ICoCollectable
    {
        #region Private Fields

        /// <summary>
        /// Created and loaded on the first read of AcctProtection_GLID; later reads reuse the same
        /// object.
        /// </summary>
        private CoGLAcctProtection _objAcctProtection_GLID;
        private CoGLAcctProtection _objAcctProtection_TermDiscountGLID;
        /// <summary>
        /// Backing field for ReceivablePayable; PopulateReceivablePayableDistributions reads this
        /// field directly after touching the property, and touching the property is what creates
        /// it.
        /// </summary>
        private CoARAPReceivablePayable _objReceivablePayable;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets/sets the Date component of the transaction date
        /// </summary>
        public int DatePeriod { get; set; }

        /// <summary>
        ///     Gets/sets the Period component of the transaction date
        /// </summary>
        public int Period { get; set; }

        public int NoteFlag { get; set; }

        /// <summary>
        /// Amount left after the detail lines. It starts from Amount and adds every detail amount
        /// except those whose application applies to the master unapplied amount, rounding each
        /// step to four places through double. For example, Amount 100 with detail amounts -60 and
        /// -30 gives 10. The value is recomputed on every read.
        /// </summary>
        public currency Unapplied
        {
            get
            {
                currency unapplied = Amount;
                for (var i = 0; i < Details.Count; i++)
                    if (!Details[i].ReceivablePayableApplication.IsAApplyToMasterUnappliedApplication)
                        unapplied = (currency) Math.Round((double) (unapplied + Details[i].Amount), 4);

                return unapplied;
            }
        }

        /// <summary>
        /// Works like Unapplied but uses the applications already on ReceivablePayable and
        /// subtracts their amounts: Amount 100 with applications of 60 and 30 gives 10. Reading it
        /// creates ReceivablePayable if it does not exist yet.
        /// </summary>
        public currency UnappliedForVoids
        {
            get
            {
                currency unapplied = Amount;
                for (var i = 0; i < ReceivablePayable.Applications.Count; i++)
                    if (!ReceivablePayable.Applications[i].IsAApplyToMasterUnappliedApplication)
                        unapplied = (currency) Math.Round(
                            (double) (unapplied - ReceivablePayable.Applications[i].Amount), 4);

                return unapplied;
            }
        }

        public string PaymentNumber { get; set; } = string.Empty;

        public string PaymentType { get; set; } = string.Empty;

        public string PaymentSubType { get; set; } = string.Empty;

        public int VendorID { get; set; } = IDNull;

        public DateTime TransDate { get; set; } = DateNull;

        public string Description { get; set; } = string.Empty;

        public string Method { get; set; } = string.Empty;
        /// <summary>
        /// Backing field for CheckNumber, which is declared further down with the other properties.
        /// </summary>
        private string _sCheckNumber = string.Empty;

        public DateTime CheckDate { get; set; } = DateNull;

        public string CardNumber { get; set; } = string.Empty;

        public string BnCdNumber { get; set; } = string.Empty;

        public DateTime CardExpDate { get; set; } = DateNull;

        public int GLID { get; set; } = IDNull;

        public currency Amount { get; set; } = 0;

        public int AppliedReceivablePayableID { get; set; } = IDNull;

        public int UnappliedGLID { get; set; } = IDNull;

        public int BranchID { get; set; } = IDNull;

        public int DivisionID { get; set; } = IDNull;

        public int BalanceSheetGroupID { get; set; } = IDNull;

        public int CashbookBalanceSheetGroupID { get; set; } = IDNull;

        public int AppliedID { get; set; } = IDNull;

        public int VoidedByID { get; set; } = IDNull;

        public int VoidingID { get; set; } = IDNull;

        public int TransactionTypeID { get; set; } = IDNull;

        public int ReceivablePayableID { get; set; } = IDNull;

        public string EFTReference { get; set; } = string.Empty;

        public string Batch { get; set; } = string.Empty;

        public int NoteID { get; set; } = IDNull;

        public string VoidNotes { get; set; } = string.Empty;

        /// <summary>
        /// Detail lines in order; PopulateReceivablePayableDistributions treats the last one as the
        /// memo line for "AD" payments and for "AI" payments that are not memo unapplies.
        /// </summary>
        public CoShDepositDetails Details { get; set; } = new CoShDepositDetails();
        /// <summary>
        /// Set only by the constructor, which rejects null.
        /// </summary>
        public Currency TransactionCurrency { get; private set; }

        /// <summary>
        /// Created empty on first read so callers never get null; the setter can replace it, and a
        /// null set is turned into a new empty object on the next read.
        /// </summary>
        public CoARAPReceivablePayable ReceivablePayable
        {
            get
            {
                if (_objReceivablePayable == null) _objReceivablePayable = new CoARAPReceivablePayable();

                return _objReceivablePayable;
            }

            set => _objReceivablePayable = value;
        }

        #endregion

        #region Public Methods

        [Obsolete("Currency should be passed in")]
        public CoAPPayment()
            : this(Currency.OperatingCurrency)
        {
        }

        /// <summary>
        /// The parameterless constructor routes here too, so every payment has a non-null
        /// TransactionCurrency.
        /// </summary>
        public CoAPPayment(Currency transactionCurrency)
        {
            TransactionCurrency = transactionCurrency ?? throw new ArgumentNullException(nameof(transactionCurrency));
        }

        /// <summary>
        /// Builds a blank detail. When asked, it presets the detail's term discount GL and
        /// department from the integer values named APTermDiscountGLID and APTermDiscountDeptID in
        /// the user-info settings.
        /// </summary>
        public CoShDepositDetail CreateDepositDetail(bool blnLoadTermDiscountGLID)
        {
            CoShDepositDetail oResult = new CoShDepositDetail();
            if (blnLoadTermDiscountGLID)
            {
                //PM002
                oResult.TermDiscountGLID = NZGetRegValueEZInt(REG_SUBKEY_ENUM.RegSubKey_UserInfo,
                    "APTermDiscountGLID");
                oResult.TermDiscountDeptID = NZGetRegValueEZInt(REG_SUBKEY_ENUM.RegSubKey_UserInfo,
                    "APTermDiscountDeptID");
            }

            return oResult;
        }

        /// <summary>
        /// Same as passing false: the detail's term discount fields keep their defaults.
        /// </summary>
        public CoShDepositDetail CreateDepositDetail()
        {
            return CreateDepositDetail(false);
        }

        /// <summary>
        /// Fills the Distributions and Applications of ReceivablePayable from Details. It appends
        /// to the existing lists and never clears them, so it is meant to run once per build.
        /// </summary>
        public void PopulateReceivablePayableDistributions()
        {
            // i indexes the header distribution being filled. j is set only when the memo section
            // creates a master unapplied distribution; after that, every application distribution
            // in the pooling pass goes to that one distribution.
            var i = INDEX_INVALID;
            var j = INDEX_INVALID;
            // Only the non-"AI" pooling pass adds to totalTermDiscount, so the "AI" paths leave
            // the header term discount at zero.
            currency totalTermDiscount = 0;
            currency totalOpenAmount = 0;

            // Going through the property here also creates _objReceivablePayable, which the rest
            // of the method uses directly.
            ReceivablePayable.LargestApplicationIndex = INDEX_INVALID;
            // Index of the last detail. With no details this is -1, so the memo section below has
            // no line to read.
            var lCoARDetailCount = Details.Count - 1;

            // Credit memo used to pay invoices
            var bARAdjustment = false;
            // Set only on the memo path; the memo-unapply branch later uses it as the target of
            // its header application and of the matching passes.
            CoARAPReceivablePayable oMasterReceivableReceivable = null;

            // Both stay null unless the memo section runs, and the memo-unapply branch relies on
            // oMasterUnappliedARDist having been set there.
            CoARAPReceivablePayableApplicationDist oMasterUnAppliedApplicationDist = null;
            CoARAPReceivablePayableDist oMasterUnappliedARDist = null;

            // Runs for "AD" and for "AI" that is not a memo unapply. The memo's application must
            // end with a distribution of GLTypeID 2; otherwise AssertionFailedException is thrown.
            if (PaymentType == "AD" || (PaymentType == "AI" && !ReceivablePayable.IsAMemoUnapplyTransaction))
            {
                #region AR Memo

                // Marks the memo path, so the method adds no separate unapplied distribution at
                // the end.
                bARAdjustment = true;

                // The memo's apply-to receivable/payable becomes the master whose distributions
                // the memo-unapply passes draw on.
                oMasterReceivableReceivable = Details[lCoARDetailCount].ReceivablePayableApplication
                    .ApplyToReceivablePayable;

                // AR Memo is the last detail line
                var lMasterUnAppliedApplicationDistIndex =
                    Details[lCoARDetailCount].ReceivablePayableApplication.Distributions.Count - 1;

                // Only the memo's last distribution is examined; earlier distributions are not
                // searched for a GLTypeID 2 entry.
                if (lMasterUnAppliedApplicationDistIndex != INDEX_INVALID)
                {
                    oMasterUnAppliedApplicationDist = Details[lCoARDetailCount].ReceivablePayableApplication
                        .Distributions[lMasterUnAppliedApplicationDistIndex];
                    if (oMasterUnAppliedApplicationDist.GLTypeID == 2) // Unapplied AR account
                    {
                        #region AR Distribution: Dr. Set-up an AR Unapplied Distribution Matching the Credit on the Master AR

                        // New header distribution that copies the memo distribution's balance
                        // sheet group, division, branch, GL and master links, so both sides point
                        // at the same accounts.
                        oMasterUnappliedARDist = new CoARAPReceivablePayableDist();

                        // Match the divisions from the MasterUnAppliedARDistribution
                        oMasterUnappliedARDist.BalanceSheetGroupID =
                            oMasterUnAppliedApplicationDist.BalanceSheetGroupID;
                        oMasterUnappliedARDist.BalanceSheetGroupNumber =
                            oMasterUnAppliedApplicationDist.BalanceSheetGroupNumber;
                        oMasterUnappliedARDist.BalanceSheetGroupName =
                            oMasterUnAppliedApplicationDist.BalanceSheetGroupName;
                        oMasterUnappliedARDist.DivisionID = oMasterUnAppliedApplicationDist.DivisionID;
                        oMasterUnappliedARDist.DivisionNumber = oMasterUnAppliedApplicationDist.DivisionNumber;
                        oMasterUnappliedARDist.DivisionName = oMasterUnAppliedApplicationDist.DivisionName;
                        oMasterUnappliedARDist.BranchID = oMasterUnAppliedApplicationDist.BranchID;
                        oMasterUnappliedARDist.BranchNumber = oMasterUnAppliedApplicationDist.BranchNumber;
                        oMasterUnappliedARDist.BranchName = oMasterUnAppliedApplicationDist.BranchName;
                        oMasterUnappliedARDist.GLTypeID = oMasterUnAppliedApplicationDist.GLTypeID;
                        oMasterUnappliedARDist.GLID = oMasterUnAppliedApplicationDist.GLID;
                        oMasterUnappliedARDist.MasterReceivablePayableDistributionID =
                            oMasterUnAppliedApplicationDist.MasterReceivablePayableDistributionID;
                        oMasterUnappliedARDist.MasterReceivablePayableDistribution =
                            oMasterUnAppliedApplicationDist.MasterReceivablePayableDistribution;

                        // Records its position; a valid j later sends every application
                        // distribution in the pooling pass to this single header distribution.
                        j = _objReceivablePayable.Distributions.Count;
                        _objReceivablePayable.Distributions.Add(oMasterUnappliedARDist);

                        // Assign it as the Distribution withing the applied memo master
                        oMasterUnAppliedApplicationDist.ReceivablePayableDistribution = oMasterUnappliedARDist;

                        // Loop through the applications and assign the master AR dist to disti on the apply to master AR
                        for (var m = 0; m < Details.Count; m++)
                        for (var o = 0; o < Details[m].ReceivablePayableApplication.Distributions.Count; o++)
                        {
                            // Every distribution of every detail, the memo included, is pointed at
                            // the new header distribution.
                            var oARApplicationDist =
                                Details[m].ReceivablePayableApplication.Distributions[o];
                            oARApplicationDist.ReceivablePayableDistribution = oMasterUnappliedARDist;

                            // Reversing distributions keep their own branch, division and balance
                            // sheet group; only non-reversing ones are moved onto the memo's.
                            if (oARApplicationDist.ReversingDist == false)
                            {
                                oARApplicationDist.BranchID = oMasterUnAppliedApplicationDist.BranchID;
                                oARApplicationDist.DivisionID = oMasterUnAppliedApplicationDist.DivisionID;
                                oARApplicationDist.BalanceSheetGroupID =
                                    oMasterUnAppliedApplicationDist.BalanceSheetGroupID;

                                // For "AD" only, a distribution with no master link yet inherits
                                // the memo's master IDs and object; links that already exist are
                                // left alone.
                                if (oARApplicationDist.MasterReceivablePayableDistributionID == IDNull)
                                    if (PaymentType == "AD")
                                    {
                                        oARApplicationDist.MasterReceivablePayableID =
                                            oMasterUnAppliedApplicationDist.MasterReceivablePayableID;
                                        oARApplicationDist.MasterReceivablePayableDistributionID =
                                            oMasterUnAppliedApplicationDist.MasterReceivablePayableDistributionID;
                                        oARApplicationDist.MasterReceivablePayableDistribution =
                                            oMasterUnAppliedApplicationDist.MasterReceivablePayableDistribution;
                                    }
                            }

                            oARApplicationDist = null;
                        }

                        #endregion
                    }
                    else
                    {
                        throw new AssertionFailedException(
                            "CoARReceipt.PopulateReceivablePayableDistributions: iMasterUnAppliedApplicationDistIndex is not found");
                    }
                }
                else
                {
                    throw new AssertionFailedException(
                        "CoARReceipt.PopulateReceivablePayableDistributions: iMasterUnAppliedApplicationDistIndex is not found");
                }

                #endregion
            }

            // Covers every type except "AI", so after the "AD" memo setup above this pooling still
            // runs, with j fixed.
            if (PaymentType != "AI")
            {
                #region  '-- For Receipt Application, Usual Application Distribution Process 

                // Pools each application distribution into a header distribution, then adds each
                // detail's application to the header in detail order.
                for (var lCoARDetailIndex = 0; lCoARDetailIndex < Details.Count; lCoARDetailIndex++)
                {
                    for (var lDistIndex = 0;
                        lDistIndex < Details[lCoARDetailIndex].ReceivablePayableApplication.Distributions.Count;
                        lDistIndex++)
                    {
                        var oARApplDist = Details[lCoARDetailIndex].ReceivablePayableApplication.Distributions[
                            lDistIndex];

                        // When j is invalid, the code finds the first header distribution that
                        // matches on GL type, balance sheet group, branch and division; otherwise
                        // it uses j directly.
                        if (j ==
                            INDEX_INVALID) // Actually: If a distributions was not setup to apply to the Unapplied AR Distribution of an AR Memo Receipt
                        {
                            //Search for distribution
                            for (var lArDetailIndex = 0;
                                lArDetailIndex < _objReceivablePayable.Distributions.Count;
                                lArDetailIndex++)
                                if (_objReceivablePayable.Distributions[lArDetailIndex].GLTypeID == oARApplDist.GLTypeID &&
                                    _objReceivablePayable.Distributions[lArDetailIndex]
                                        .BalanceSheetGroupID == oARApplDist.BalanceSheetGroupID &&
                                    _objReceivablePayable.Distributions[lArDetailIndex].BranchID ==
                                    oARApplDist.BranchID &&
                                    _objReceivablePayable.Distributions[lArDetailIndex].DivisionID ==
                                    oARApplDist.DivisionID)
                                {
                                    i = lArDetailIndex;
                                    break;
                                }

                            // If not found, create a new one
                            if (i == INDEX_INVALID)
                            {
                                // No match was found, so the code adds a header distribution that
                                // copies the key and display fields; its amounts start at their
                                // defaults and are accumulated below.
                                var oARDis = new CoARAPReceivablePayableDist();
                                // store dist..
                                oARDis.BalanceSheetGroupID = oARApplDist.BalanceSheetGroupID;
                                oARDis.BalanceSheetGroupNumber = oARApplDist.BalanceSheetGroupNumber;
                                oARDis.BalanceSheetGroupName = oARApplDist.BalanceSheetGroupName;
                                oARDis.DivisionID = oARApplDist.DivisionID;
                                oARDis.DivisionNumber = oARApplDist.DivisionNumber;
                                oARDis.DivisionName = oARApplDist.DivisionName;
                                oARDis.BranchID = oARApplDist.BranchID;
                                oARDis.BranchNumber = oARApplDist.BranchNumber;
                                oARDis.BranchName = oARApplDist.BranchName;
                                oARDis.GLTypeID = oARApplDist.GLTypeID;
                                oARDis.GLID = oARApplDist.GLID;

                                i = _objReceivablePayable.Distributions.Count;
                                _objReceivablePayable.Distributions.Add(oARDis);
                                oARDis = null;
                            }
                        }
                        else
                        {
                            i = j;
                        }

                        // Adds this distribution's amount and term discount onto the header one.
                        // Example: two distributions with the same GL type, group, branch and
                        // division of 40 and 25 end up as one header distribution of 65.
                        totalOpenAmount = currency.Add(totalOpenAmount, oARApplDist.Amount);
                        oARApplDist.ReceivablePayableDistribution = _objReceivablePayable.Distributions[i];
                        _objReceivablePayable.Distributions[i].TermDiscount =
                            currency.Add(_objReceivablePayable.Distributions[i].TermDiscount,
                                oARApplDist.TermDiscount);
                        _objReceivablePayable.Distributions[i].Amount = currency.Add(
                            _objReceivablePayable.Distributions[i].Amount,
                            oARApplDist.Amount);
                        // OpenAmount is reset to zero on every pooled header distribution.
                        _objReceivablePayable.Distributions[i].OpenAmount = 0;
                        totalTermDiscount = currency.Add(totalTermDiscount, oARApplDist.TermDiscount);
                        // Tracks the header distribution with the largest absolute running amount;
                        // because the test is >=, a later equal amount takes over the index.
                        if (Math.Abs((double) _objReceivablePayable.Distributions[i].Amount) >=
                            Math.Abs((double) ReceivablePayable.LargestApplicationAmount))
                        {
                            ReceivablePayable.LargestApplicationIndex = i;
                            ReceivablePayable.LargestApplicationAmount =
                                _objReceivablePayable.Distributions[i].Amount;
                        }

                        //            '-- If the balance sheet groups don't match, set up the base distributions
                        //            '   to be applied to the AccounmtBalanceSheetGroup
                        if (oARApplDist.ApplyToBalanceSheetGroupID != oARApplDist.BalanceSheetGroupID)
                        {
                            // For a cross-group application, the code looks up the intercompany
                            // accounts for the two groups, passing whether the amount is negative,
                            // and stores them on the distribution.
                            var lApplyToIntercompanyGLID = IDNull;
                            var lIntercompanyGLID = IDNull;
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(
                                (double) oARApplDist.Amount < 0,
                                oARApplDist.ApplyToBalanceSheetGroupID,
                                oARApplDist.BalanceSheetGroupID,
                                ref lApplyToIntercompanyGLID,
                                ref lIntercompanyGLID);

                            oARApplDist.ApplyToIntercompanyGLID = lApplyToIntercompanyGLID;
                            oARApplDist.IntercompanyGLID = lIntercompanyGLID;
                        }

                        // Reset so the next distribution searches again instead of reusing this
                        // index.
                        i = INDEX_INVALID;
                    }

                    //-- Sales tax adjustment calc new application info and maintain the rest of the application
                    //-- Copy other variables to final object
                    if (Details[lCoARDetailIndex].TaxAdjustment)
                    {
                        // A tax-adjusted detail marks its application and attaches the sales tax
                        // credit memo computed from the detail.
                        Details[lCoARDetailIndex].ReceivablePayableApplication.TaxAdjustment = true;
                        Details[lCoARDetailIndex].ReceivablePayableApplication.SalesTaxCreditMemo =
                            Details[lCoARDetailIndex].SalesTaxCreditMemo();
                    }

                    _objReceivablePayable.Applications.Add(Details[lCoARDetailIndex].ReceivablePayableApplication);
                }

                #endregion
            }
            else if (PaymentType == "AI" && !ReceivablePayable.IsAMemoUnapplyTransaction)
            {
                #region AR Unapplying a Credit Memo usage

                // Runs six passes from strictest to loosest matching. A pass does nothing once an
                // earlier one has used up every remaining amount, and pass 1 also adds each
                // non-memo detail's temporary application to the header.
                var distPasses = true;
                DistributeApplicationsToMasterDistributions(oMasterReceivableReceivable, 1, ref distPasses);
                DistributeApplicationsToMasterDistributions(oMasterReceivableReceivable, 2, ref distPasses);
                DistributeApplicationsToMasterDistributions(oMasterReceivableReceivable, 3, ref distPasses);
                DistributeApplicationsToMasterDistributions(oMasterReceivableReceivable, 4, ref distPasses);
                DistributeApplicationsToMasterDistributions(oMasterReceivableReceivable, 5, ref distPasses);
                DistributeApplicationsToMasterDistributions(oMasterReceivableReceivable, 6, ref distPasses);

                //-- Copy the TempReceivablePayableApplication to the _objReceivablePayable
                //-- object and change signs on the amounts.

                var applicationCount = _objReceivablePayable.Applications.Count;
                // Header application that applies back to the memo's receivable/payable; the
                // applications are counted before it is added, which keeps it out of the loop
                // below.
                var oHeaderApplication = new CoARAPReceivablePayableApplication();
                oHeaderApplication.ApplyToReceivablePayable = oMasterReceivableReceivable;
                _objReceivablePayable.Applications.Add(oHeaderApplication);

                // Walks only the applications present before the header was added, including the
                // temporary ones added by pass 1.
                for (var n = 0; n < applicationCount; n++)
                {
                    var oApplication = _objReceivablePayable.Applications[n];

                    for (var iDistIndex = 0; iDistIndex < oApplication.Distributions.Count; iDistIndex++)
                    {
                        var oAppDist = oApplication.Distributions[iDistIndex];

                        CoARAPReceivablePayableApplicationDist oHeaderAppDist = null;
                        // Finds the header distribution already grouped under the same master
                        // distribution ID; the loop leaves null when none matches.
                        for (var headerDistIndex = 0;
                            headerDistIndex < oHeaderApplication.Distributions.Count;
                            headerDistIndex++)
                        {
                            oHeaderAppDist = oHeaderApplication.Distributions[headerDistIndex];
                            if (oHeaderAppDist.MasterReceivablePayableDistributionID ==
                                oAppDist.MasterReceivablePayableDistributionID)
                                break;
                            oHeaderAppDist = null;
                        }

                        if (oHeaderAppDist == null)
                        {
                            // Create the header application's distribution
                            oHeaderAppDist = new CoARAPReceivablePayableApplicationDist();
                            // oMasterUnappliedARDist was set by the memo section, which runs under
                            // this same condition or throws.
                            oHeaderAppDist.ReceivablePayableDistribution = oMasterUnappliedARDist;
                            oHeaderAppDist.MasterReceivablePayableID = oAppDist.MasterReceivablePayableID;
                            oHeaderAppDist.MasterReceivablePayableDistributionID =
                                oAppDist.MasterReceivablePayableDistributionID;
                            oHeaderAppDist.ApplyToReceivablePayableID = oAppDist.MasterReceivablePayableID;
                            oHeaderAppDist.ApplyToReceivablePayableDistributionID =
                                oAppDist.MasterReceivablePayableDistributionID;
                            oHeaderAppDist.ApplyToBalanceSheetGroupID = oAppDist.BalanceSheetGroupID;
                            oHeaderAppDist.ApplyToBranchID = oAppDist.BranchID;
                            oHeaderAppDist.ApplyToDivisionID = oAppDist.DivisionID;

                            // Copy GLType and GLID (It would be better to copy all, but the amount fileds and 
                            // IDs for the various other distributions mix things up!)
                            oHeaderAppDist.GLID = oAppDist.MasterReceivablePayableDistribution.GLID;
                            oHeaderAppDist.GLTypeID = oAppDist.MasterReceivablePayableDistribution.GLTypeID;

                            // Fill in the Division/busines center info.
                            oHeaderAppDist.BranchID = oAppDist.BranchID;
                            oHeaderAppDist.DivisionID = oAppDist.DivisionID;
                            oHeaderAppDist.BalanceSheetGroupID = oAppDist.BalanceSheetGroupID;

                            // Finally... add the distribution to the header applications
                            oHeaderApplication.Distributions.Add(oHeaderAppDist);
                        }

                        // Reverse/accumulate the Applied Amount
                        oHeaderAppDist.Amount = currency.Subtract(oHeaderAppDist.Amount, oAppDist.Amount);
                        // The header takes the negated amounts. Example: two distributions under
                        // master distribution 7 of 30 and 20 give a header distribution of -50 and
                        // add -50 to the header application.
                        oHeaderApplication.Amount = currency.Subtract(oHeaderApplication.Amount, oAppDist.Amount);

                        // Update accounts
                        //            '-- If the balance sheet groups don't match, set up the base distributions
                        //            '   to be applied to the AccounmtBalanceSheetGroup
                        if (oAppDist.ApplyToBalanceSheetGroupID != oAppDist.BalanceSheetGroupID)
                        {
                            // Same intercompany lookup as the pooling pass, but here the flag
                            // passed is whether the amount is positive.
                            var lApplyToIntercompanyGLID = IDNull;
                            var lIntercompanyGLID = IDNull;
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(
                                (double) oAppDist.Amount > 0,
                                oAppDist.ApplyToBalanceSheetGroupID,
                                oAppDist.BalanceSheetGroupID,
                                ref lApplyToIntercompanyGLID,
                                ref lIntercompanyGLID);

                            oAppDist.ApplyToIntercompanyGLID = lApplyToIntercompanyGLID;
                            oAppDist.IntercompanyGLID = lIntercompanyGLID;
                        }
                    }
                }

                #endregion
            }
            else if (PaymentType == "AI")
            {
                #region AR Unapplying a user Unapplied Receipt Transaction without a Credit Memo

                // AR unapplying a user Unapplied Receipt Transaction without a Credit Memo.
                // In IDG 4.21, this causes the original AR receipt  transaction to edit itself as an Unapplied
                // Receipt Transaction user posts it again with withoug a Credit Memo
                // NOTE: We believe that the original Unapplied Distribution usage data remains intact in this
                // particular Unapplying case.
                // Also for 5.x:
                // THERE IS NO CreditMemoCheckCurrencies on the transaction

                //-- Unapplying User Unapplied Receipt Transaction without CM
                var oARDist = new CoARAPReceivablePayableDist();
                // Builds a single unapplied header distribution from the payment's own group,
                // division, branch and UnappliedGLID.
                oARDist.BalanceSheetGroupID = BalanceSheetGroupID;
                oARDist.DivisionID = DivisionID;
                oARDist.BranchID = BranchID;
                oARDist.GLTypeID = 2;
                oARDist.DistTypeID = 1;
                oARDist.GLID = UnappliedGLID;
                i = _objReceivablePayable.Distributions.Count;
                _objReceivablePayable.Distributions.Add(oARDist);

                // Every distribution in every detail is then linked to that one header
                // distribution.
                for (var m = 0; m < Details.Count; m++)
                for (var n = 0; n < Details[m].ReceivablePayableApplication.Distributions.Count; n++)
                {
                    var oApplicationDist = Details[m].ReceivablePayableApplication.Distributions[n];
                    oApplicationDist.ReceivablePayableDistribution = oARDist;
                    oApplicationDist = null;
                }

                // Each detail's application is added as is; intercompany accounts are then filled
                // in across all applications.
                for (var k = 0; k < Details.Count; k++)
                    _objReceivablePayable.Applications.Add(Details[k].ReceivablePayableApplication);

                //-- Add IDC accounts

                for (var p = 0; p < _objReceivablePayable.Applications.Count; p++)
                for (var q = 0; q < _objReceivablePayable.Applications[p].Distributions.Count; q++)
                {
                    // Only cross-group distributions that have no ApplyToIntercompanyGLID get a
                    // lookup, so accounts already present are kept.
                    var oHeaderAppDist = _objReceivablePayable.Applications[p].Distributions[q];

                    // If not the same and the intercompany accounts don't already exist, get them
                    if (oHeaderAppDist.ApplyToBalanceSheetGroupID != oHeaderAppDist.BalanceSheetGroupID &&
                        oHeaderAppDist.ApplyToIntercompanyGLID == IDNull)
                    {
                        var lApplyToIntercompanyGLID = IDNull;
                        var lIntercompanyGLID = IDNull;
                        CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(
                            (double) oHeaderAppDist.Amount > 0,
                            oHeaderAppDist.ApplyToBalanceSheetGroupID,
                            oHeaderAppDist.BalanceSheetGroupID,
                            ref lApplyToIntercompanyGLID,
                            ref lIntercompanyGLID);

                        oHeaderAppDist.ApplyToIntercompanyGLID = lApplyToIntercompanyGLID;
                        oHeaderAppDist.IntercompanyGLID = lIntercompanyGLID;
                    }
                }

                #endregion
            }

            // Stores the pooled term discount, which is zero unless the non-"AI" pass added to it.
            _objReceivablePayable.TermDiscount = (double) totalTermDiscount;

            // A remaining Unapplied amount becomes its own distribution, except on the "AD" and
            // memo paths. Example: Amount 100 with details of -60 and -30 adds a distribution
            // whose Amount and OpenAmount are both 10. Unapplied is recomputed on each read.
            if (Unapplied != 0 && bARAdjustment == false)
            {
                var oARDetailDist = new CoARAPReceivablePayableDist();
                oARDetailDist.BalanceSheetGroupID = BalanceSheetGroupID;
                oARDetailDist.DivisionID = DivisionID;
                oARDetailDist.BranchID = BranchID;
                oARDetailDist.GLTypeID = 2;
                oARDetailDist.DistTypeID = 2; // Unapplied Distribution
                oARDetailDist.GLID = UnappliedGLID;
                oARDetailDist.Amount = Unapplied;
                oARDetailDist.OpenAmount = Unapplied;

                i = _objReceivablePayable.Distributions.Count;
                ReceivablePayable.Distributions.Add(oARDetailDist);
                oARDetailDist = null;
            }
        }

        /// <summary>
        /// One matching pass for the memo-unapply case. Modes 1 to 3 cap each piece at the master's
        /// open amount, and modes 4 to 6 allow going past it. Modes 1 and 4 match on division and
        /// branch, 2 and 5 on balance sheet group, and 3 and 6 accept anything. bContinueLooping
        /// comes back true only if some distribution still has an amount left.
        /// </summary>
        private void DistributeApplicationsToMasterDistributions(
            CoARAPReceivablePayable oMaster, int iMode, ref bool bContinueLooping)
        {
            int m;
            int lCoARDetailCount;
            // An earlier pass used everything, so this one is skipped.
            if (!bContinueLooping) return;
            bContinueLooping = false;
            bool bPermitSplit;
            if (iMode > 3)
                bPermitSplit = true;
            else
                bPermitSplit = false;
            lCoARDetailCount = Details.Count - 1; // Ignore the AR unapplied dist
            for (m = 0; m < lCoARDetailCount; m++)
            {
                for (var p = 0; p < Details[m].ReceivablePayableApplication.Distributions.Count; p++)
                {
                    var oApplyArDist = Details[m].ReceivablePayableApplication.Distributions[p];
                    // Mode 1 must run first: it seeds TempAmount from Amount, and the later modes
                    // work only on what remains.
                    if (iMode == 1) oApplyArDist.TempAmount = oApplyArDist.Amount;

                    // We're done
                    if (oApplyArDist.TempAmount == 0) continue;
                    // Master distributions are tried in list order; the first one that matches and
                    // has room takes the piece.
                    var lMasterArDetailCount = oMaster.Distributions.Count;
                    for (int q = 0, loopTo = lMasterArDetailCount - 1; q <= loopTo; q++)
                    {
                        // The test below groups as GLTypeID == 1 && (TempOpenAmount != 0 |
                        // bPermitSplit) && TempAmount != 0, because | binds tighter than &&. A
                        // master distribution with no open amount left is therefore used only when
                        // splitting is allowed.
                        var oMasterArDist = oMaster.Distributions[q];

                        // Is it there?
                        if (oMasterArDist.GLTypeID == 1 &&
                            oMasterArDist.TempOpenAmount != 0 | bPermitSplit &&
                            oApplyArDist.TempAmount != 0)
                        {
                            var bUseIt = false;
                            switch (iMode)
                            {
                                case 1:
                                case 4:
                                {
                                    // Match Divisions then branches
                                    if (oMasterArDist.DivisionID == oApplyArDist.DivisionID &&
                                        oMasterArDist.BranchID == oApplyArDist.BranchID)
                                        bUseIt = true;
                                    break;
                                }
                                case 2:
                                case 5:
                                {
                                    if (oMasterArDist.BalanceSheetGroupID ==
                                        oApplyArDist.BalanceSheetGroupID)
                                        bUseIt = true;
                                    break;
                                }
                                case 3:
                                case 6:
                                {
                                    // Just use any distribution
                                    bUseIt = true;
                                    break;
                                }
                            }

                            if (bUseIt)
                            {
                                // --- Use the entire remaining amount
                                currency dApplyAmount;
                                // Without splitting, the piece is at most the master's open
                                // amount, with the sign that moves both amounts toward zero.
                                // Example: remaining 50 against open 30 gives -30, leaving 20 and
                                // 0; remaining -50 against open -30 gives 30, leaving -20 and 0.
                                if (bPermitSplit == false)
                                {
                                    // If the master remaining amount is positive, make sure apply to amount is negative
                                    // -or- 
                                    // If the master remaining amount is negative, make sure apply to amount is negative
                                    if ((double) oMasterArDist.TempOpenAmount > 0)
                                        dApplyAmount = (currency)(-Math.Min((double) oApplyArDist.TempAmount,
                                            (double) oMasterArDist.TempOpenAmount));
                                    else
                                        dApplyAmount = (currency)(-Math.Max((double) oApplyArDist.TempAmount,
                                            (double) oMasterArDist.TempOpenAmount));
                                }
                                else
                                {
                                    // With splitting, the whole remaining amount goes to this
                                    // master distribution, even past its open amount: remaining 20
                                    // against open 0 leaves the master at -20.
                                    dApplyAmount = -oApplyArDist.TempAmount;
                                }

                                // Split off the peice, if any to 
                                // remaing as reversing distribution
                                var oArHeaderDist = (CoARAPReceivablePayableApplicationDist) oApplyArDist.Clone();

                                // Accumulate the amounts
                                oApplyArDist.TempAmount += dApplyAmount;
                                oMasterArDist.TempOpenAmount += dApplyAmount;
                                // The cloned piece carries the opposite of dApplyAmount, for
                                // example 30 when dApplyAmount is -30, and the temporary
                                // application's amount grows by the same value.
                                oArHeaderDist.Amount = -dApplyAmount;

                                // LargestAmount...
                                Details[m].TempReceivablePayableApplication.Amount =
                                    currency.Add(Details[m].TempReceivablePayableApplication.Amount,
                                        -dApplyAmount);

                                // Set the Apply to properties

                                oArHeaderDist.MasterReceivablePayableID = oMasterArDist.ReceivablePayableID;
                                // The piece is linked to the master distribution and moved onto
                                // its branch, division and balance sheet group before it joins the
                                // temporary application.
                                oArHeaderDist.MasterReceivablePayableDistributionID = oMasterArDist.ID;
                                oArHeaderDist.MasterReceivablePayableDistribution = oMasterArDist;

                                // Switch divisions
                                oArHeaderDist.BranchID = oMasterArDist.BranchID;
                                oArHeaderDist.DivisionID = oMasterArDist.DivisionID;
                                oArHeaderDist.BalanceSheetGroupID = oMasterArDist.BalanceSheetGroupID;

                                Details[m].TempReceivablePayableApplication.Distributions.Add(oArHeaderDist);

                                // We're done
                                if (oApplyArDist.TempAmount == 0) break;
                            }
                        }
                    } // For q...

                    // Still some left
                    if (oApplyArDist.TempAmount != 0) bContinueLooping = true;
                } // For p

                // Only pass 1 adds the temporary application, so each non-memo detail appears once
                // in Applications however many passes run.
                if (iMode == 1)
                {
                    Details[m].TempReceivablePayableApplication.
                        ApplyToReceivablePayable = Details[m].ReceivablePayableApplication.ApplyToReceivablePayable;

                    _objReceivablePayable.Applications.Add(Details[m].TempReceivablePayableApplication);
                }
            } // For m...
        }

        /// <summary>
        /// Picks a numeric code from PaymentType and PaymentSubType, with "Rev" choosing the other
        /// code of each pair; any other PaymentType leaves 0.
        /// </summary>
        public void SetTransactionType()
        {
            var lTransactionnType = 0;

            if (PaymentType == "P")
            {
                // Mar 13, 2006, copied from COSCREDITMEMOratio, recoded for check type
                if (PaymentSubType == "Rev")
                    lTransactionnType = 23;
                else
                    lTransactionnType = 22;
            }

            if (PaymentType == "R")
            {
                if (PaymentSubType == "Rev")
                    lTransactionnType = 27;
                else
                    lTransactionnType = 26;
            }

            if (PaymentType == "AD")
            {
                // For "AD", the pair depends on the Type stored in APPayments for the payment
                // whose ID is AppliedID, trimmed before comparing with "P"; any other Type gives
                // 29 or 28.
                if (Connection.GetSingleDBValueString("Type", "APPayments", "PaymentID = " + AppliedID)
                    .Trim() == "P")
                {
                    if (PaymentSubType == "Rev")
                        lTransactionnType = 25;
                    else
                        lTransactionnType = 24;
                }
                else if (PaymentSubType == "Rev")
                    lTransactionnType = 29;
                else
                    lTransactionnType = 28;
            }

            TransactionTypeID = lTransactionnType;
        }

        /// <summary>
        /// Returns the index of the first detail that has a nonzero term discount but a department
        /// ID below 1; it returns INDEX_INVALID when there is none or when Details is null.
        /// </summary>
        public int CheckForMissingDept()
        {
            var lResult = INDEX_INVALID;
            if (Details != null)
                for (var i = 0; i < Details.Count; i++)
                    if (Details[i].TermDiscount != 0 && Details[i].TermDiscountDeptID < 1)
                        return i;

            return lResult;
        }

        #endregion

        #region Public Properties

        public string CheckNumber
        {
            get => _sCheckNumber;
            set => _sCheckNumber = value;
        }

        /// <summary>
        /// Loaded once, on first read, for the GLID column of APPaymentDetails; later reads return
        /// the same object.
        /// </summary>
        public CoGLAcctProtection AcctProtection_GLID
        {
            get
            {
                if (_objAcctProtection_GLID == null)
                {
                    _objAcctProtection_GLID = new CoGLAcctProtection();
                    _objAcctProtection_GLID.Load("APPaymentDetails", "GLID");
                }

                return _objAcctProtection_GLID;
            }
        }

        /// <summary>
        /// Same lazy pattern, for the TermDiscountGLID column of APPaymentDetails.
        /// </summary>
        public CoGLAcctProtection AcctProtection_TermDiscountGLID
        {
            get
            {
                if (_objAcctProtection_TermDiscountGLID == null)
                {
                    _objAcctProtection_TermDiscountGLID = new CoGLAcctProtection();
                    _objAcctProtection_TermDiscountGLID.Load("APPaymentDetails", "TermDiscountGLID");
                }

                return _objAcctProtection_TermDiscountGLID;
            }
        }

        #endregion
    }


    /// <summary>
    /// List wrapper around CoCollection, exposed under a COM ProgId.
    /// </summary>
    [ProgId("CoAPPayments_NET.CoAPPayments")]
    [Obsolete("Use IEnumerable<CoAPPayment> instead")]
    public class CoAPPayments
    {
        private CoCollection<CoAPPayment> _m_col;

        private CoCollection<CoAPPayment> _col
        {
            get
            {
                // Created on first use, so Count is 0 before anything is added.
                if (_m_col == null) _m_col = new CoCollection<CoAPPayment>();

                return _m_col;
            }
            set => _m_col = value;
        }

        public CoAPPayment this[int i] => _col[i];

        public int Count => _col.Count;

        /// <summary>
        /// Returns the count after adding, which is the new item's 1-based position.
        /// </summary>
        public int Add(CoAPPayment Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        /// <summary>
        /// Returns a new payment in the operating currency without adding it; call Add to keep it
        /// in the list.
        /// </summary>
        public CoAPPayment Create()
        {
            var detail = new CoAPPayment();
            return detail;
        }
    }
}
