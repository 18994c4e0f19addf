namespace DG.EA.BL
{
    /// <summary>
    /// ICWarehouses.WarehouseTypeID: 1 standard, 2 defective, 3 unavailable, 6 drop ship (dummy),
    /// 7 fixed asset (the type an asset transfer keeps the asset's bin in), 9 return to vendor.
    /// </summary>
    public static class CoICWarehouseTypeEnum
    {
        public const int FixedAsset = 7;
    }
}
