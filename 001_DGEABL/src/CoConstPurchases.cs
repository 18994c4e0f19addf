namespace DG.EA.BL
{
    /// <summary>
    /// Base types and transaction types of purchase receipts. A receipt's base type follows its
    /// order's (POOrders.BaseTypeID: 1 PO, 2 RTV order); the transaction types are ShTransactionTypes rows.
    /// </summary>
    public static class CoConstPurchases
    {
        public const int BASETYPEID_PO = DG.DB.Utils.Core.BaseTypes.btPO;
        public const int BASETYPEID_RECEIPT = 1;
        public const int BASETYPEID_RTVSHIPMENT = 2;
        public const int TRANSACTIONTYPEID_PURCHASERECEIPT = 32;
        public const int TRANSACTIONTYPEID_RTVSHIPMENT = 33;
        /// <summary>A receipt that may hold both incoming and returned lines; Save narrows it to one of the two.</summary>
        public const int TRANSACTIONTYPEID_PORRTVRECEIPT = 34;
    }
}
