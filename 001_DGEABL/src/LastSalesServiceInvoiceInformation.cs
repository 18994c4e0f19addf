/*
 * Reports on the last sale or service of an item for one piece of equipment before a transaction
 * date. It checks whether the meter usage since then reached the item's expected yield and builds
 * a warning when it did not. Yield data and the last transaction are each loaded once, on first
 * read. Loading the transaction also reads usage between its date and the transaction date, using
 * the yield's meter type. The remaining properties are computed from these: adjusted yield,
 * minimum expected usage, shortage and warning text. The public constructor builds the concrete
 * services, and the internal one accepts any implementations.
 */
using System;

using DG.EA.BL.ItemTransactionHistory.Ports;
using DG.EA.BL.services;
using DG.Resources;

namespace DG.EA.BL
{
    public class LastSalesServiceInvoiceInformation
    {
        private const string ME_NAME = "LastSalesServiceInvoiceInformation";

        private ItemYieldService.YieldInformation _yieldInfo;
        private ItemSalesTransactionService.TransactionInfo _lastTransaction;
        /// <summary>
        /// Set only while LastTransaction loads and a previous date exists, or to 0 by Usage when
        /// there is none.
        /// </summary>
        private int? _usage;

        private DateTime _TransDate { get; set; }
        private int _EquipmentId { get; set; }

        private IItemSalesTransactionService _ItemSalesTransactionService { get; }
        private IItemYieldService _ItemYieldService { get; }
        private IMeterReadingService _MeterReadingService { get; }

        public LastSalesServiceInvoiceInformation(int customerid, int locationid,
            DateTime transDate, int itemid, int equipmentid)
            : this(transDate, equipmentid,
                  new ItemSalesTransactionService(locationid, itemid, equipmentid),
                  new ItemYieldService(itemid, equipmentid),
                  new MeterReadingService(equipmentid))
        { }


        private string _linkedequipmentwarning = Strings.StringGet("LastSalesServiceInvoiceInformation", "ThisItemIsConsumableAndIsNotLinkedToAnEquipment");
        private string _linkedcontractwarning = Strings.StringGet("LastSalesServiceInvoiceInformation", "ThisItemIsConsumableAndIsNotLinkedToAContract");
        private string _usagewarning = Strings.StringGet("LastSalesServiceInvoiceInformation", "UsageIsXLessThanTheMinimumExpectedValue");

        internal LastSalesServiceInvoiceInformation(DateTime transDate, int equipmentid, IItemSalesTransactionService itemsalestransactionservice,
            IItemYieldService itemyieldservice, IMeterReadingService meterreadingservice)
        {
            this._TransDate = transDate;
            this._EquipmentId = equipmentid;
            this._ItemYieldService = itemyieldservice;
            this._ItemSalesTransactionService = itemsalestransactionservice;
            this._MeterReadingService = meterreadingservice;
        }

        ItemYieldService.YieldInformation YieldInfo
        {
            get
            {
                if (_yieldInfo == null)
                    _yieldInfo = _ItemYieldService.GetYieldInformation();
                return _yieldInfo;
            }
        }

        /// <summary>
        /// The first read also loads YieldInfo, through UsageMeterTypeId, when a previous
        /// transaction date exists.
        /// </summary>
        ItemSalesTransactionService.TransactionInfo LastTransaction
        {
            get
            {
                if (_lastTransaction == null)
                {
                    _lastTransaction = _ItemSalesTransactionService.GetLastTransaction(_TransDate);
                    if (_lastTransaction.Date != DateTime.MinValue)
                        _usage = _MeterReadingService.GetUsage(_lastTransaction.Date, _TransDate, UsageMeterTypeId);
                }

                return _lastTransaction;
            }
        }

        public bool PreviousTransactionExists
        {
            get { return LastTransaction.Date != DateTime.MinValue; }
        }

        public DateTime? LastTransactionDate
        {
            get { return LastTransaction.Date; }
        }

        public int LastTransactionSalesCount
        {
            get { return LastTransaction.SalesCount; }
        }

        public int LastTransactionServiceCount
        {
            get { return LastTransaction.ServiceCount; }
        }

        public int? LastTransactionQuantity
        {
            get { return LastTransaction.AdjustedQuantity; }
        }

        public DB.currency? LastTransactionPrice
        {
            get { return LastTransaction.AveragePrice; }
        }

        /// <summary>
        /// PreviousTransactionExists is read first, which loads LastTransaction, so _usage is
        /// filled before it is returned.
        /// </summary>
        public int? Usage
        {
            get
            {
                if (!PreviousTransactionExists)
                    _usage = 0;

                return _usage;
            }
        }

        public int? Yield
        {
            get { return YieldInfo.Yield; }
        }

        public double MinimumYieldPercentage
        {
            get { return YieldInfo.MinimumYieldPercentage; }
        }
        
        public int? UsageMeterTypeId
        {
            get { return YieldInfo.MeterType.MeterTypeId; }
        }

        public string UsageMeterType
        {
            get { return YieldInfo.MeterType.MeterTypeCode; }
        }

        public bool IsConsumable
        {
            // A null or non-positive yield means the item is not consumable.
            get { return (Yield.GetValueOrDefault() > 0); }
        }

        public int? AdjustedYield
        {
            get
            {
                int? yield = Yield;
                int? quantity = LastTransactionQuantity;
                if (!yield.HasValue || !quantity.HasValue)
                    return null;

                // Yield is multiplied by the last quantity; for example, 5000 * 2 = 10000.
                return yield.GetValueOrDefault() * quantity.GetValueOrDefault();
            }
        }

        public int? YieldPercentage
        {
            get
            {
                int? usage = Usage;
                int? adjustedYield = AdjustedYield; //  Quantity * this.Yield

                if (!usage.HasValue || !adjustedYield.HasValue)
                    return null;

                // Usage is scaled by 100 before the integer division, for example
                // 9000 * 100 / 10000 = 90.
                return usage.GetValueOrDefault() * 100 / adjustedYield.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Non-consumable items and items with no previous transaction always count as met.
        /// Otherwise usage and minimum must both have values, and usage must be at least the
        /// minimum; for example, 7000 against 8000 is not met.
        /// </summary>
        public bool MetMinimumExpected
        {
            get
            {
                if ((IsConsumable) && (PreviousTransactionExists))
                {
                    int? usage = Usage;
                    int? mineu = MinimumExpectedUsage;
                    return ((usage.GetValueOrDefault() >= mineu.GetValueOrDefault()) && (usage.HasValue && mineu.HasValue));
                }
                return true;
            }
        }

        public int? MinimumExpectedUsage
        {
            get
            {
                // Both factors are lifted to double, and a null adjusted yield stays null. For
                // example, 10000 * 0.8 gives 8000, which Convert.ToInt32 then rounds to the
                // nearest integer.
                double? tmp = AdjustedYield;
                tmp = tmp * MinimumYieldPercentage;
                return (tmp.HasValue) ? Convert.ToInt32(tmp.Value) : (int?)null;
            }
        }

        public int? UsageShortage
        {
            get
            {
                // The shortage is the minimum minus the usage, for example 8000 - 7000 = 1000. It
                // is null when the minimum was met.
                if (!MetMinimumExpected)
                {
                    int? minExpected = MinimumExpectedUsage;
                    int? usage = Usage;
                    return (minExpected.HasValue && usage.HasValue) ? minExpected.GetValueOrDefault() - usage.GetValueOrDefault() : (int?)null;
                }
                else
                    return null;
            }
        }

        public bool UsageShortageWarning
        {
            get { return !MetMinimumExpected; }
        }

        public bool IsLinkedConsumable
        {
            get { return IsConsumable && _EquipmentId != DB.Utils.Basic.IDNull; }
        }

        /// <summary>
        /// The checks run in order: billable and non-consumable lines get no warning. Then missing
        /// equipment and a missing contract each get their own warning. Only after that is the
        /// shortage formatted with N0 into the usage warning.
        /// </summary>
        public string GetWarningMessage(int contractid, bool billable)
        {
            if (billable)
                return "";

            if (!IsConsumable)
            {
                return "";
            }
            else
            {
                if (_EquipmentId == DB.Utils.Basic.IDNull)
                {
                    return _linkedequipmentwarning;
                }
                else if (contractid == DB.Utils.Basic.IDNull)
                {
                    return _linkedcontractwarning;
                }
                else
                {
                    if (!MetMinimumExpected && UsageShortage.HasValue)
                        return string.Format(_usagewarning, UsageShortage.Value.ToString("N0"));
                    else
                        return "";
                }
            }
        }

        /// <summary>
        /// Always uses billable false and contract ID -1.
        /// </summary>
        [Obsolete("WarningMessage has been replaced with GetWarningMessage, which takes contractid and billable into account.")]
        public string WarningMessage
        {
            get { return GetWarningMessage(-1, false); }
        }
    }
}
