namespace DG.EA.BL
{
    /// <summary>
    /// StockingCodeID of a bin (as CoIC.IC_STOCKING_CODE).
    /// </summary>
    public enum CoICStock_StockingCode
    {
        DEFAULT = (int)CoIC.IC_STOCKING_CODE.ICSTOCK_STANDARD
    }
}
