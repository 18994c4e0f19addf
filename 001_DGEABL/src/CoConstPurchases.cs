namespace DG.EA.BL {
    /// <summary>Base types (POOrders/POReceipts.BaseTypeID) and transaction types (ShTransactionTypes) of purchasing.</summary>
    public static class CoConstPurchases {
        /// <summary>A purchase order; its receipts carry the same base type.</summary>
        public const int BASETYPEID_PO = 1;
        public const int BASETYPEID_RECEIPT = BASETYPEID_PO;
        /// <summary>A return-to-vendor order; its shipments carry the same base type.</summary>
        public const int BASETYPEID_RTVSHIPMENT = 2;

        public const int TRANSACTIONTYPEID_PURCHASERECEIPT = 46;
        public const int TRANSACTIONTYPEID_RTVSHIPMENT = 47;
        /// <summary>A receipt that may hold both received and returned lines; it becomes one of the two above when it holds only one kind.</summary>
        public const int TRANSACTIONTYPEID_PORRTVRECEIPT = 48;
    }
}
