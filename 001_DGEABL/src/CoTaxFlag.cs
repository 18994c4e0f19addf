namespace DG.EA.BL
{
    /// <summary>
    /// TaxFlagID of a new line: 1, the seeded flag row with bit 0 (SHTaxFlags NONE), which
    /// CoSOOrderDetail pairs with TaxFlag 0 and CoSalesItemDetail starts TaxFlagID at.
    /// </summary>
    public enum CoTaxFlag
    {
        TAXABLE = 1
    }
}
