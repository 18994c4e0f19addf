namespace DG.EA.BL
{
    /// <summary>
    /// ShTransactionTypes IDs of the sales fulfillment and of the shipments it makes: a shipment
    /// (55) and its void (56), an RMA return shipment (64) and its void (65).
    /// </summary>
    public static class Erp
    {
        public enum e_Sales_Transaction_Types
        {
            s_FUL_FULFILLMENT = (int)TransactionTypeIDEnum.PackSlipTransaction,
            s_RET_RETURN = 55,
            s_RET_RETURN_REV = 56,
            s_RMA_TO_RETURN = 64,
            s_RMA_TO_RETURN_REV = 65
        }
    }
}
