/*
 * A plain data holder for one sales order transaction line, with no logic of its own. It carries
 * the item, unit of measure, quantities, pricing, cost, ledger, warehouse and bin, kit and source
 * document links. Most numeric properties start at 0 and strings start empty. TaxFlagID starts at
 * 1, ContractDetailID and BranchID start at Basic.IDNull, and the SODetail, SOShipDetail and
 * ShipTo references stay null until a caller assigns them.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.Utils;
    using DG.DB;
    using DG.DB.Utils;

    
    [ProgId("CoSOTransactionLink_NET.CoSOTransactionLink")]
    public class CoSOTransactionLink : ICoCollectable
    {
        private const string ME_NAME = "CoSOTransactionLinks";
        public int ItemID { get; set; }
        public string Item { get; set; } = string.Empty;
        public int UMID { get; set; }
        public string UM { get; set; } = string.Empty;
        public double ConvFactor { get; set; } = 0;
        public string ItemDesc { get; set; } = string.Empty;
        public double Quantity { get; set; } = 0;
        // Returned Quantity: How Much Has Been Allocated to a Return So Far (or prior to current Process)
        public double ReturnedQuantity { get; set; } = 0;
        // Return Allocated: How Much in the Returns Bins will have been allocated during this process
        public double ReturnAllocated { get; set; } = 0;
        // Request To Return: How Much Quantity USER Wants to Return during this process
        public double ReturnQuantity { get; set; } = 0;
        // Returnable Quantity: How Much of the item not already allocated to a Return is Left to Return
        public double ReturnableQuantity { get; set; } = 0;
        /// <summary>
        /// Money amounts use DG.DB.currency, while quantities, the conversion factor, Discount and
        /// the rate fields are double.
        /// </summary>
        public DG.DB.currency Price { get; set; } = 0;
        public DG.DB.currency DisplayPrice { get; set; } = 0;
        public DG.DB.currency OrigUnitCost { get; set; } = 0;
        public DG.DB.currency Freight { get; set; } = 0;
        public bool Bill { get; set; }
        public double Discount { get; set; } = 0;
        public int EquipmentID { get; set; }
        public int ContractID { get; set; }
        public int SOID { get; set; }
        public string SerialNumber { get; set; } = string.Empty;
        public int SODetailID { get; set; }
        public int SODetailBinID { get; set; }
        public int VendorID { get; set; }
        public int FulfillDetailBinID { get; set; }
        public int AppliedFulfillDetailBinID { get; set; }
        public int ReportMaterialBinID { get; set; }
        public int AppliedReportMaterialBinID { get; set; }
        public int POReceiptDetailBinID { get; set; }
        public string SONumber { get; set; } = "";
        public DG.DB.currency POReceiptCost { get; set; } = 0;
        public bool SerialNumberWasAllocated { get; set; } = false;
        public bool BSABillForServices { get; set; } = false;
        public int ContractItemLimitID { get; set; }
        public int TaxFlag { get; set; }
        /// <summary>
        /// Starts at 1 while TaxFlag starts at 0, so the two differ on a new link until a caller
        /// sets them.
        /// </summary>
        public int TaxFlagID { get; set; } = 1;
        public DG.DB.currency CalculatedOutCost { get; set; } = 0;
        public DG.DB.currency OutCost { get; set; } = 0;
        public DG.DB.currency OutCostExtended { get; set; } = 0;
        public int GLID { get; set; }           //income
        public int UnearnedRevenueGLID { get; set; }
        public int DeptID { get; set; }
        public int CostGLID { get; set; }       //expense
        public int CostDeptID { get; set; }
        public int CostAppliedGLID { get; set; }
        public int CostAppliedDeptID { get; set; }
        public double OutCostRate { get; set; } = 0;
        public bool UseBaseOutCost { get; set; } = false;
        public bool OverrideOutCost { get; set; } = false;      //used for overriding the Out Cost.
        public string Warehouse { get; set; } = string.Empty;
        public int WarehouseID { get; set; }
        public int WarehouseTypeID { get; set; }
        public int WarehouseCostingTypeID { get; set; }
        public string Bin { get; set; } = string.Empty;
        public int BinID { get; set; }
        public bool IsAssembledBin { get; set; } = false;
        public int StockTypeID { get; set; }
        public string LineNumber { get; set; } = String.Empty;
        public int ParentKitID { get; set; }
        public double KitComponentQuantity { get; set; } = 0;
        public double KitComponentWeighting { get; set; } = 0;
        public bool DoImport { get; set; } = false;
        /// <summary>
        /// SODetail and SOShipDetail both hold CoSOOrderDetail objects; null means none is
        /// attached.
        /// </summary>
        public CoSOOrderDetail SODetail { get; set; } = null;
        public CoSOOrderDetail SOShipDetail { get; set; } = null;
        public CoSOFulfillShipTo ShipTo { get; set; } = null;
        public int ContractDetailLinkFlag { get; set; } = 0;

        /// <summary>
        /// Starts at Basic.IDNull, unlike ContractID and the other ID properties, which start at 0.
        /// </summary>
        public int ContractDetailID { get; set; } = DG.DB.Utils.Basic.IDNull;

        // Branch/Balance Sheet Group ID
        public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
    }
}
