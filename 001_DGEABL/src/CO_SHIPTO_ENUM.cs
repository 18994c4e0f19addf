namespace DG.EA.BL
{
    /// <summary>
    /// ShipToTypeID of a purchase order.
    /// </summary>
    public enum CO_SHIPTO_ENUM
    {
        shReceivingWarehouse = 1
    }
}
