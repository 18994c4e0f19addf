namespace DG.EA.BL
{
    /// <summary>
    /// ICBins.StockTypeID (as ICLibrary.IC_STOCK_TYPES).
    /// </summary>
    public enum CoStockType
    {
        INVENTORY = 1
    }
}
