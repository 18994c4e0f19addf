/*
 * Loads one warehouse with its costing type and, optionally, one of its bins into a
 * WarehouseBinDetailModel. It throws when the query reports no result.
 */
using DG;
using DG.DB;
using DG.EA.BL.ports;
using DG.EA.BL.DataModel;

namespace DG.EA.BL.DataStore
{
    public class WarehouseStore : IWarehouseStore
    {
        public WarehouseBinDetailModel RetrieveWareHouseBinDetails(int warehouseID, int binID)
        {
            // The inner join to ICWarehouseCostingTypes means a warehouse without a matching
            // costing type returns no row. The bin is a left join, so a missing or unmatched bin
            // still yields the warehouse, with Bin and BinDesc as '' and StockTypeID 0.
            string query = @"
SELECT w.Warehouse,
       w.Description AS WareDesc,
       w.WarehouseTypeID,
       w.WarehouseCostingTypeID,
       w.CostPoolID,
	   ISNULL(b.Bin, '') AS Bin,
       ISNULL(b.Description, '') AS BinDesc,
       ISNULL(b.StockTypeID, 0) AS StockTypeID,
       w.BranchID,
       wct.WarehouseCostingType,
       wct.CostingFlag
FROM      ICWarehouses            w
JOIN      ICWarehouseCostingTypes wct ON w.WarehouseCostingTypeID = wct.WarehouseCostingTypeID
          -- If BinID is IDNULL then this will bring in NULL values for the columns pulled from b
LEFT JOIN ICBins                  b   ON w.WarehouseID = b.WarehouseID
                                     AND b.BinID = [@BinID]
WHERE  w.WarehouseID = [@WarehouseID]";
            SQLString sqlString = new SQLString(query);
            Results results = null;
            sqlString.addInt("@WarehouseID", warehouseID);
            sqlString.addZNInt("@BinID", binID);
            // A false result throws ApplicationException instead of returning null, so callers
            // never receive null from this method.
            if (Connection.ExecuteSQLStringWithRs(sqlString, out results))
            {
                var wareHouseBinDetail = new WarehouseBinDetailModel();
                    
                // If results is null after a successful execute, the model is returned with its
                // defaults: null strings and zero IDs.
                if (results != null)
                {
                    wareHouseBinDetail.WareHouse = results.FieldValueString("Warehouse");
                    wareHouseBinDetail.WareHouseDescription = results.FieldValueString("WareDesc");
                    wareHouseBinDetail.Bin = results.FieldValueString("Bin");
                    wareHouseBinDetail.BinDescription = results.FieldValueString("BinDesc");
                    wareHouseBinDetail.StockTypeID= results.FieldValueInt("StockTypeID");
                    wareHouseBinDetail.WareHouseTypeID = results.FieldValueInt("WarehouseTypeID");
                    wareHouseBinDetail.WarehouseCostingTypeID= results.FieldValueInt("WarehouseCostingTypeID");
                    wareHouseBinDetail.CostPoolID = results.FieldValueInt("CostPoolID");
                    wareHouseBinDetail.BranchID = results.FieldValueInt("BranchID");
                    wareHouseBinDetail.WarehouseCostingTypeName = results.FieldValueString("WarehouseCostingType");
                    wareHouseBinDetail.WareHouseCostingFlag = results.FieldValueInt("CostingFlag");


                }
                // Results are closed only after every field has been copied into the model,
                // because the reads need them open.
                Connection.CloseResults(results);
                return wareHouseBinDetail;
            }
            else
            {
                throw new System.ApplicationException("no results are obtained.");
            }
        }
    }
}
