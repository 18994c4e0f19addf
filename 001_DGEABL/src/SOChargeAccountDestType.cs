namespace DG.EA.BL
{
    /// <summary>
    /// Where a sales document's charge account moves to (CoARChargeAccount.enumChargeAccountDestType).
    /// </summary>
    public enum SOChargeAccountDestType
    {
        WorkOrder = (int)CoARChargeAccount.enumChargeAccountDestType.cadtSCWorkOrderTransaction
    }
}
