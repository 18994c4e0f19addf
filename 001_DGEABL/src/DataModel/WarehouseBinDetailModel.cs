/*
 * Flat holder for one warehouse row, joined with its costing type and an optional bin, filled by
 * WarehouseStore.RetrieveWareHouseBinDetails.
 */
namespace DG.EA.BL.DataModel
{
    public class WarehouseBinDetailModel
    {
        public int StockTypeID { get; set; }
        public int WareHouseTypeID { get; set; }
        public int WarehouseCostingTypeID { get; set; }
        public int CostPoolID { get; set; }
        public int BranchID { get; set; }
        public int WareHouseCostingFlag{ get; set; }
        public string WareHouse { get; set; }
        public string WareHouseDescription { get; set; }
        /// <summary>
        /// This is empty when no bin matched, as is BinDescription, and StockTypeID is then 0.
        /// </summary>
        public string Bin { get; set; }
        public string BinDescription { get; set; }
        public string WarehouseCostingTypeName { get; set; }
       
    }
}
