namespace DG.EA.BL
{
    /// <summary>
    /// Codes that the IC and SO classes name as Enums.X; other modules' codes stand in other parts
    /// of this class.
    /// </summary>
    public static partial class Enums
    {
        /// <summary>Fulfillment line group types (GroupTypeID: 1 and 3 are CoSOFulfillShipTo.ShipState, 2 a return).</summary>
        public static class ARItemType
        {
            public const int Service = 4;
        }

        /// <summary>ICWarehouses.WarehouseTypeID, as CoICWarehouseTypeEnum.</summary>
        public static class ICWarehouseTypes
        {
            public const int DefectiveInventory = 2;
        }

        public enum WarehouseTypes
        {
            DropShip = 6
        }

        /// <summary>Stocking codes of drop-ship warehouses (as CoIC.IC_STOCKING_CODE).</summary>
        public enum DOStockingCodes
        {
            DropShip = 3
        }
    }
}
