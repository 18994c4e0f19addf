/*
 * One enum names sixteen receivables document type IDs, from sales invoices to applied refunds, so
 * code can compare them by name.
 */
namespace DG.EA.BL {
    /// <summary>ShTransactionTypes.TransactionTypeID of the receivables documents.</summary>
    public enum CoTransactionTypes {
        SalesInvoice = 1,
        SalesCreditMemo = 2,
        SalesDebitMemo = 3,
        ARInvoice = 4,
        ARDebitMemo = 5,
        ARCreditMemo = 6,
        ServiceContractInvoice = 7,
        ServiceContractCreditMemo = 8,
        ServiceContractRenewalInvoice = 9,
        ServiceContractRenewalCreditMemo = 10,
        ProjectSvcBillInvoice = 11,
        ProjectSvcBillCreditMemo = 12,
        /// <summary>
        /// From here the IDs rise by two; 13, 15, 17 and 19 have no member.
        /// </summary>
        CustomerPayments = 14,
        AppliedCustomerPayments = 16,
        CustomerRefunds = 18,
        AppliedCustomerRefunds = 20
    }
}
