/*
 * Carries one material line: the item, serial number, quantity and unit of measure with its
 * conversion factor, price, cost and discount, billing and stocking flags, GL and department IDs,
 * return and service codes, and warranty state. The constructor gives each instance its own empty
 * CoICDetailBins. PriceManager is created on first read and then reused, and WarrantyGroup is only
 * held for whichever caller sets it.
 */
using DG.Utils;
using DG.DB;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportMaterial_NET.CoSCReportMaterial")]
    public class CoSCReportMaterial : ICoCollectable
    {
        private const string ME_NAME = "CoSCReportMaterial";

        /// <summary>
        /// Stays null until PriceManager is first read.
        /// </summary>
        private CoICPriceManager _oICPriceManager;
        private CoICTransactionWarrantyGroup _oWarrantyGroup;

        public int ItemID { get; set; } = 0;
        public string Item { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public bool Serialized { get; set; } = false;
        public string SerialNumber { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public double Quantity { get; set; } = 0.0;
        public int UMID { get; set; } = 0;
        public string UM { get; set; } = string.Empty;
        public double ConvFactor { get; set; } = 0.0;
        public currency Price { get; set; } = 0;
        public currency Cost { get; set; } = 0;
        public double Discount { get; set; } = 0.0;
        public bool Bill { get; set; } = false;
        public bool Stocked { get; set; } = false;
        public int GLID { get; set; } = 0;
        public int DeptID { get; set; } = 0;
        public int CostGLID { get; set; } = 0;
        public int CostDeptID { get; set; } = 0;
        public int CostAppliedGLID { get; set; } = 0;
        public int CostAppliedDeptID { get; set; } = 0;
        public int StockTypeID { get; set; } = 0;
        public bool OverriddenCost { get; set; } = false;
        public int ReturnCodeID { get; set; } = 0;
        public string ReturnRemarks { get; set; } = string.Empty;
        public int ServiceCodeID { get; set; } = 0;
        /// <summary>
        /// The initializer leaves this null, but the constructor replaces it, so a new instance has
        /// a bin collection until a caller assigns another value.
        /// </summary>
        public CoICDetailBins Bins { get; set; } = null;
        public bool WarrantyStarted { get; set; } = false;
        public bool IsWarrantied { get; set; } = false;
        public int TransactionWarrantyID { get; set; } = 0;

        public CoSCReportMaterial()
        {
            this.Bins = new CoICDetailBins();
        }

        /// <summary>
        /// The finalizer drops the cached price manager reference.
        /// </summary>
        ~CoSCReportMaterial()
        {
            _oICPriceManager = null;
        }

        /// <summary>
        /// Plain storage for a warranty group; nothing in this class creates or reads it.
        /// </summary>
        public CoICTransactionWarrantyGroup WarrantyGroup
        {
            get { return _oWarrantyGroup; }
            set { _oWarrantyGroup = value; }
        }

        /// <summary>
        /// Read-only property; the first read creates the manager and later reads return that same
        /// instance.
        /// </summary>
        public CoICPriceManager PriceManager
        {
            get
            {
                if ((_oICPriceManager == null))
                {
                    _oICPriceManager = new CoICPriceManager();
                }
                return _oICPriceManager;
            }
        }
    }
}
