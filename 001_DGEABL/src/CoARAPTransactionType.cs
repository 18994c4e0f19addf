namespace DG.EA.BL {
    /// <summary>TransactionTypeID of a vendor invoice, as CoAPVoucher.TransactionTypeID gives it for an A/P and a P/O invoice.</summary>
    public enum CoARAPTransactionType {
        INVOICE = 40,
        UNAPPROVED_INVOICE = 43
    }
}
