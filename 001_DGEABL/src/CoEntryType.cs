namespace DG.EA.BL {
    /// <summary>ShEntryTypes.ShEntryTypeID of the equipment history entries that purchasing writes for serialized items.</summary>
    public enum CoEntryType {
        InboundFromVendor = 20,
        InboundFromVendorToInventory = 21,
        SupplierReturn = 22,
        RTV = 23,
        RTVReverse = 24
    }
}
