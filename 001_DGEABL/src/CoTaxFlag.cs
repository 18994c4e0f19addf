namespace DG.EA.BL
{
    /// <summary>
    /// TaxFlagID of a line; 1, the taxable flag, is the default of a new line.
    /// </summary>
    public enum CoTaxFlag
    {
        TAXABLE = 1
    }
}
