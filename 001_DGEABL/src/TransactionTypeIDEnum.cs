namespace DG.EA.BL {
    /// <summary>ShTransactionTypes.TransactionTypeID of the sales fulfillment documents.</summary>
    public enum TransactionTypeIDEnum {
        Invoice = 1,
        CreditMemo = 2,
        DebitMemo = 3,
        ProjectBilling = 11,
        ProjectCreditMemo = 12,
        PackSlipTransaction = 31
    }
}
