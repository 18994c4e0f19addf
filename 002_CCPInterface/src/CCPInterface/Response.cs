using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Security.Cryptography;

namespace CCPInterface
{
    #region Recurring

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RecurringSchedule {

        private double amountField;

        private string frequencyField;

        private int intervalField;

        private string nonBusinessDaysHandlingField;

        private string startDateField;

        private int totalCountField;

        public double Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }

        public string Frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }

        public int Interval {
            get {
                return this.intervalField;
            }
            set {
                this.intervalField = value;
            }
        }

        public string NonBusinessDaysHandling {
            get {
                return this.nonBusinessDaysHandlingField;
            }
            set {
                this.nonBusinessDaysHandlingField = value;
            }
        }

        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }

        public int TotalCount {
            get {
                return this.totalCountField;
            }
            set {
                this.totalCountField = value;
            }
        }

        private string groupIdField;
        public string GroupId
        {
            get
            {
                return this.groupIdField;
            }
            set
            {
                this.groupIdField = value;
            }
        }

    }

    #endregion
}
namespace CCPInterface {
    #region Level 3 Values

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class Level3LineItemsMC {
        
        private System.Collections.Generic.List<MasterCard> masterCard;
        
        public System.Collections.Generic.List<MasterCard> MasterCard {
            get {
                return this.masterCard;
            }
            set {
                this.masterCard = value;
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class MasterCard {
        
        private string itemDescription = "unk";
        
        private string productCode = "unk";
        
        private int quantity;
        
        private string unitOfMeasure = "unk";
        
        private double unitCost;
        
        private double taxAmount;
        
        private double taxRate;

        private double discountAmount;
        
        private string alternateTaxIdentifier = "unk";
        
        private string taxTypeApplied = "unk";
        
        private string discountIndicator = "unk";
        
        private string netGrossIndicator = "unk";

        private double extendedItemAmount;
        
        private string debitCreditIndicator = "unk";
        
        public string ItemDescription {
            get {
                return this.itemDescription;
            }
            set {
                this.itemDescription = FormatForSageLevel3.RemoveInvalid_ItemDescription_NotProvided(value);
            }
        }
        
        public string ProductCode {
            get {
                return this.productCode;
            }
            set {
                this.productCode = FormatForSageLevel3.RemoveInvalid_ProductCode_NotProvided(value);
            }
        }
        
        public int Quantity {
            get {
                return this.quantity;
            }
            set {
                this.quantity = value;
            }
        }
        
        public string UnitOfMeasure {
            get {
                return this.unitOfMeasure;
            }
            set {
                this.unitOfMeasure = value;
            }
        }
        
        public double UnitCost {
            get {
                return this.unitCost;
            }
            set {
                this.unitCost = value;
            }
        }
        
        public double TaxAmount {
            get {
                return this.taxAmount;
            }
            set {
                this.taxAmount = value;
            }
        }
        
        public double TaxRate {
            get {
                return this.taxRate;
            }
            set {
                this.taxRate = value;
            }
        }
        
        public double DiscountAmount {
            get {
                return this.discountAmount;
            }
            set {
                this.discountAmount = value;
            }
        }
        
        public string AlternateTaxIdentifier {
            get {
                return this.alternateTaxIdentifier;
            }
            set {
                this.alternateTaxIdentifier = value;
            }
        }
        
        public string TaxTypeApplied {
            get {
                return this.taxTypeApplied;
            }
            set {
                this.taxTypeApplied = value;
            }
        }
        
        public string DiscountIndicator {
            get {
                return this.discountIndicator;
            }
            set {
                this.discountIndicator = value;
            }
        }
        
        public string NetGrossIndicator {
            get {
                return this.netGrossIndicator;
            }
            set {
                this.netGrossIndicator = value;
            }
        }
        
        public double ExtendedItemAmount {
            get {
                return this.extendedItemAmount;
            }
            set {
                this.extendedItemAmount = value;
            }
        }
        
        public string DebitCreditIndicator {
            get {
                return this.debitCreditIndicator;
            }
            set {
                this.debitCreditIndicator = value;
            }
        }
    }
    
    

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Visa {
        
        private string commodityCode = "unk";
        
        private string itemDescription = "unk";
        
        private string productCode = "unk";
        
        private int quantity;
        
        private string unitOfMeasure = "unk";
        
        private double unitCost;
        
        private double vatTaxAmount;
        
        private double vatTaxRate;
        
        private double discountAmount;
        
        private double lineItemTotal;
        
        public string CommodityCode {
            get {
                return this.commodityCode;
            }
            set {
                this.commodityCode = value;
            }
        }
        
        public string ItemDescription {
            get {
                return this.itemDescription;
            }
            set {
                this.itemDescription = FormatForSageLevel3.RemoveInvalid_ItemDescription_NotProvided(value);
            }
        }
        
        public string ProductCode {
            get {
                return this.productCode;
            }
            set {
                this.productCode = FormatForSageLevel3.RemoveInvalid_ProductCode_NotProvided(value);
            }
        }
        
        public int Quantity {
            get {
                return this.quantity;
            }
            set {
                this.quantity = value;
            }
        }
        
        public string UnitOfMeasure {
            get {
                return this.unitOfMeasure;
            }
            set {
                this.unitOfMeasure = value;
            }
        }
        
        public double UnitCost {
            get {
                return this.unitCost;
            }
            set {
                this.unitCost = value;
            }
        }
        
        public double VatTaxAmount {
            get {
                return this.vatTaxAmount;
            }
            set {
                this.vatTaxAmount = value;
            }
        }
        
        public double VatTaxRate {
            get {
                return this.vatTaxRate;
            }
            set {
                this.vatTaxRate = value;
            }
        }
        
        public double DiscountAmount {
            get {
                return this.discountAmount;
            }
            set {
                this.discountAmount = value;
            }
        }
        
        public double LineItemTotal {
            get {
                return this.lineItemTotal;
            }
            set {
                this.lineItemTotal = value;
            }
        }
    }
    

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    public class Level3LineItemsVisa {
        
        private System.Collections.Generic.List<Visa> visa;
        
        public System.Collections.Generic.List<Visa> Visa {
            get {
                return this.visa;
            }
            set {
                this.visa = value;
            }
        }
    }

    #endregion
}
