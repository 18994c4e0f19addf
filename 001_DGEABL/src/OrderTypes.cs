namespace DG.EA.BL
{
    /// <summary>
    /// POOrderTypes.OrderTypeID of a plain purchase.
    /// </summary>
    public enum OrderTypes
    {
        Purchasing = 1
    }
}
