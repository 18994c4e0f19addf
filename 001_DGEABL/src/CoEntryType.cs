namespace DG.EA.BL
{
    /// <summary>
    /// ShEntryTypes IDs of the equipment history entries that purchase receipts make.
    /// </summary>
    public enum CoEntryType
    {
        InboundFromVendor = 20,
        InboundFromVendorToInventory = 21,
        SupplierReturn = 22,
        RTV = 23,
        RTVReverse = 24
    }
}
