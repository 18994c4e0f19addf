using System;
using System.Runtime.InteropServices;

using DG.Resources;

using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

using DG.Exceptions;

using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Holds one distribution line of a recurring payable voucher: account, department, branch,
    /// division, job and amount, plus fields kept only so the line behaves like a regular voucher
    /// detail once loaded into the UI.
    /// </summary>
    [ProgId("CoAPVoucherDetail_NET.CoAPVoucherRecurringDetail")]
    public class CoAPVoucherRecurringDetail : ICoCollectable
    {
        private CoGLAcctProtection _objAcctProtection_GLID;
        private const string ME_NAME = "CoAPVoucherRecurringDetail";

        public string Description { get; set; } = String.Empty;
        // All summary level amounts (Shipping, Misc.) must be allocated to one individual distribution detail.  If no distribution detail is defined,
        // then the distribution detail is created using the appropriate default account from the appropriate form.  This AcctProtection_GLID guarantees 
        // that one and only one Voucher distribution detail uses the default account protected at the form, and that the GLacct can't be reused in another
        // detail line.

        public CoGLAcctProtection AcctProtection_GLID
        {
            get
            {
                // The protection object is created and loaded from APVoucherDetails.GLID on first
                // access only, so later reads reuse the same instance and do not reload it.
                if (_objAcctProtection_GLID == null)
                {
                    _objAcctProtection_GLID = new CoGLAcctProtection();
                    _objAcctProtection_GLID.Load("APVoucherDetails", "GLID");
                }
                return _objAcctProtection_GLID;
            }
        }
        /// <summary>
        /// IDs start at Basic.IDNull rather than zero, so an unset account, department, branch,
        /// division or job can be told apart from a real row ID.
        /// </summary>
        public int GLID { get; set; } = Basic.IDNull;
        public string AcctNumber { get; set; } = String.Empty;
        public string AcctName { get; set; } = String.Empty;
        public int DeptID { get; set; } = Basic.IDNull;
        public string DeptNumber { get; set; } = String.Empty;
        public string DeptName { get; set; } = String.Empty;
        public currency Amount { get; set; } = (currency)0M;
        public int DetailID { get; set; } = Basic.IDNull;
        public int BranchID { get; set; } = Basic.IDNull;
        public string BranchNumber { get; set; } = String.Empty;
        public string BranchName { get; set; } = String.Empty;
        public int DivisionID { get; set; } = Basic.IDNull;
        public string DivisionNumber { get; set; } = String.Empty;
        public string DivisionName { get; set; } = String.Empty;
        public int JobID { get; set; } = Basic.IDNull;
        public string JobNumber { get; set; } = String.Empty;
        // The following fields are not used by the detail recurring voucher object, but they are used to maintain
        // consistent behavior when the recurring voucher loads into the UI.
        //
        // This functionality is used by certain UI tools when distributing summary level charges (such as 
        // Shipping and Miscellaneous) across individual detail lines.  The amount hits the largest detail, and if there
        // are no detail lines, a new detail is created with default accounts from the appropriate forms.
        public currency AmountDistributed { get; set; } = (currency)0;
        /// <summary>
        /// Consts.INDEX_INVALID means no largest detail has been found yet; callers must check for
        /// it before using it as an index into the detail list.
        /// </summary>
        public int IndexOfLargestDistributedDetail { get; set; } = Consts.INDEX_INVALID;
        public currency LargestDistributedDetailAmount { get; set; } = (currency)0M;
        public int IndexOfLargestSingleQuantityDistributedDetail { get; set; } = Consts.INDEX_INVALID;
        public currency LargestSingleQuantityDistributedDetailAmount { get; set; } = (currency)0M;
        // The following fields are not used by the detail recurring voucher object, but they are used to maintain
        // consistent behavior when the recurring voucher loads into the UI.
        //
        // These fields are to support the determination whether a tax flag or tax code is valid without knowledge of 
        // the Payable Accounting settings.  For example, if Tax interface is INT_TI_AVALARA, and the TaxFlagID is 
        // YES, the Taxable flag is set to yes because this indicates that the detail is taxable.  Without this flag,
        // the UI would have to potentially purge the TaxCode and present an error, or turn this into a TaxFlagID
        // of NO.
        public bool Taxable { get; set; } = false;
        public int TaxCodeID { get; set; } = Basic.IDNull;
        /// <summary>
        /// TaxFlagID starts at 1 while TaxFlag starts at 0, so a new detail does not start with the
        /// same value in both fields.
        /// </summary>
        public int TaxFlagID { get; set; } = 1;
        public int TaxFlag
        {
            get;
            set;
        } = 0;   // This should be TaxableFlag from the TaxPage, but to avoid creating a dependancy this is created here.  It is the superset of the tax flags
                 // that are implemented through the harness - since AvaTax has maximum implementation of types, and harness has all, it is OK to include the AvaTax
                 // flags - we won't break anything by allowing them to come through this process.
        public int TaxExemptCodeID { get; set; } = Basic.IDNull; // both apvoucherrecurringcharges and apvoucherdetails have this property ... it's what ties into tax exempt page
        // The following fields are not used by the detail recurring voucher object, but they are used to maintain
        // consistent behavior when the recurring voucher loads into the UI.
        //
        // This is used to determine whether or not the default utility authority is used, or the default tax code.
        public int TaxUtilityTaxAuthorityID { get; set; } = Basic.IDNull;
        // The following field is not used by the detail recurring voucher object, but it is used to maintain
        // consistent behavior when the recurring voucher loads into the UI.
        public bool ExcludeFromTermsDisc { get; set; } = false;
    }
}
