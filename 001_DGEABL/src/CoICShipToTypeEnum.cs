namespace DG.EA.BL
{
    /// <summary>
    /// ShipToTypeID of a transfer order; None ships to no address record.
    /// </summary>
    public static class CoICShipToTypeEnum
    {
        public const int None = 0;
    }
}
