using System;
using System.Linq;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Resources;
using DG.DB;
using DG.Utils;
using DG.EA.BL;
using privilix.mivonex.bl.currency;


namespace DG.EA.BL
{
    public interface IBaseDetails
    {
        #region COMMON PROPERTIES
        int Count { get; }
        CoItemDetailBase this[int i] { get; }
        #endregion
    }

    public interface IChargeAccountContainer
    {
        CoARChargeAccount ChargeAccount { get;}
        int TransactionID { get; }
        string ChargeAccountInfo { get; set; }
        string ReferenceNumber { get; }
        bool ChargeAccountExists { get; }
        int ChargeMethodID { get; }
    }

    public interface ICoDirtyable
    {
        bool IsDirty { get; set; }
    }
    public interface ICoSCContractBaseRateScheduler
	{
        /// <summary>
        /// When set, the base schedule dates are worked out again before NextBaseIncreaseDate and
        /// NextBaseScheduleDetailID are read.
        /// </summary>
        bool RecalcBaseScheduleDates { get; set; }
        bool BaseRateScheduleIsRenewalType { get; set; }
        int BaseRateScheduleStartDateType { get; set; }
        DateTime NextBaseIncreaseDate { get; set; }
        int NextBaseScheduleDetailID { get; set; }
        bool IsDirty { get; set; }
    }

    interface ICoSCContractOvgRateScheduler
	{
        bool OvgRateScheduleIsRenewalType { get; set; }
        DateTime NextOvgIncreaseDate { get; set; }
        int NextOvgScheduleDetailID { get; set; }
        bool IsDirty { get; set; }
    }

    public interface ICoScWOSvc
    {
        /// <summary>
        /// lBillToID is passed by ref, so this call may change the bill-to the caller goes on to
        /// use.
        /// </summary>
        int UpdateCall(int lCallID, ref int lBillToID, CoSCCall oCall, double ServerTimeZoneBias);
    }



    public interface ICoscCallSvc
    {
        void UpdateReport(int lCallID, string sCallNumber, CoSCQReport oReport);
        void UpdateLabor(int lCallID, CoSCQReportLabor oLabor, string sAppUserName);
        void DeleteLabor(int reportLaborID);
        void DeleteInterupts(int lCallID);
    }

    public interface IEHTrackingTransDetail
    {
        CoSCEquipment get_Equipment();
        void ClearEquipment();
    }


    public interface IMergeable
    {
        /// <summary>
        /// With bVerifyMode set, the merge only checks and reports through oResultSet and
        /// nErrSeverity; the caller should inspect both before running the real merge.
        /// </summary>
        bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref DG.DB.Results oResultSet, ref int nErrSeverity);

    }

    public interface ISHDBFileUI
    {
        void Notify(CoSHDBFileMessage msg);
    }

    public interface IShipTo
    {
        int ShipToTypeID { get; set;  }
        int ShipToID { get; set; }
        string ShipToAttn { get; set; }
        string ShipToName { get; set; }
        string ShipToAddress { get; set; }
        string ShipToCity { get; set; }
        string ShipToState { get; set; }
        string ShipToZip { get; set; }
        string ShipToCountry { get; set; }
    }

    public interface ITGParent
    {
        int LinkID { get; }             //  the ID of the object that is being tracked
        /// <summary>
        /// The ID passed here is the tracking configuration's own ID; DefaultConfig carries the
        /// approval configuration ID, so the two must not be swapped.
        /// </summary>
        int TrackingConfigID { get; }   //  The ID of the TrackingConfig that is being tracked, NOT the ID of the ApprovalConfig record
        CoShTGEntryTypes TGProperties { get; }  //  Returns the EntryType object that the LinkID points to
        int DefaultConfig { get; }      //  The ID of the default ApprovalConfig to use
    }

    /// <summary>
    /// These constants are stored as integers, so existing values must not be renumbered.
    /// </summary>
    public struct SCBillCodeTypes
    {
        public const Int32 Unknown = 0;
        public const Int32 Standard = 1;
        public const Int32 Warranty = 2;
        public const Int32 Advanced = 3;
    }

	/// <summary>
	/// The numeric values are stored with contract charges, so existing members must keep their
	/// numbers.
	/// </summary>
	public enum MiscChargeBillFrequencies
	{
		BillAlways = 1,
		BillOnce = 2,
		BillForPeriod = 3
	}

	/// <summary>
	/// Combined options have their own values rather than bit flags, so they cannot be built by
	/// OR-ing Base, Overage and Lease.
	/// </summary>
	public enum MiscChargeBillWiths
	{
		Base = 1,
		Overage = 2,
		BaseAndOverage = 3,
		Lease = 4,
		LeaseAndBase = 5,
		LeaseAndOverage = 6,
		BaseAndOverageAndLease = 7
	}
}

namespace DG.EA.BL.AR.domain.ports
{
    interface ICustomer
    {
        string Code { get; }
        IEnumerable<string> Aliases { get; }
    }
}

namespace DG.EA.BL.DataStore
{
    public interface IBillingContractStore
    {
        /// <summary>
        /// Methods whose names start with Q write to the queue tables used while a billing is
        /// prepared; the matching non-Q methods write the posted billing records.
        /// </summary>
        void InsertIntoQBillingContractOverageMinimums(CoSCQBillingContractOverageMinimums qBillingContractOverageMinimums);
        [Obsolete("This method is deprecated. Do not use in production code.")]
        void UpdateContractOverageMinimumAmountToBill(int BillingID, int ContractDetailID, int ContractID, currency AmountToBill);
        [Obsolete("This method is deprecated. Do not use in production code.")]
        void InsertIntoQBillingContractOverageMinimumDistributions(CoSCQBillingContractOverageMinimumDistributions qBillingContractOverageMinimumDistributions);
        [Obsolete("This method is deprecated. Do not use in production code.")]
        void DeleteQBillingContractOverageMinimumDistributions(int BillingID, int ContractDetailID);

        void InsertIntoBillingContractOverageMinimums(CoSCBillingContractOverageMinimums BillingContractOverageMinimums);
        [Obsolete("This method is deprecated. Do not use in production code.")]
        void InsertIntoBillingContractOverageMinimumDistributions(CoSCBillingContractOverageMinimumDistributions BillingContractOverageMinimumDistributions);

        void InsertIntoQBillingContractOverageMinimumDetails(CoSCQBillingContractOverageMinimumDetails qBillingContractOverageMinimumDetails);
        /// <summary>
        /// Replaces the deprecated contract-level amount update; the amount to bill is now kept per
        /// detail row.
        /// </summary>
        void UpdateContractOverageMinimuDetailsAmountToBill(CoSCQBillingContractOverageMinimumDetails qBillingContractOverageMinimumDetails);
        void InsertIntoBillingContractOverageMinimumDetails(CoSCBillingContractOverageMinimumDetails billingContractOverageMinimumDetails);

        void InsertIntoQBillingContractOverageMinimumMeterGroups(CoSCQBillingContractOverageMinimumMeterGroups qBillingContractOverageMinimumMeterGroups);
        void InsertIntoBillingContractOverageMinimumMeterGroups(CoSCBillingContractOverageMinimumMeterGroups billingContractOverageMinimumMeterGroups); 
    }

    public interface ICustomerStore
    {
        string GetPriceLevelName(int pricelLevelID);

    }

    interface ISCDistributionCodeStore
    {
        /// <summary>
        /// The next number is found among codes starting with codeBeginsWith and split by
        /// separator, so changing either value restarts the sequence.
        /// </summary>
        int GetNextSequenceNumber(Consts.enumCustomDistributionType eForType, string codeBeginsWith, string separator);
        /// <summary>
        /// Returns whether any code was replaced; renaming a contract number must also rename its
        /// distribution codes or they stop matching the contract.
        /// </summary>
        bool ReplaceDistributionCode(string oldContractNumber, string newContractNumber);
    }

    public interface IServiceContractStore
    {
        void InsertIntoOverageMinimums(CoSCContractOverageMinimums contractOverageMinimums);
        void UpdateIntoOverageMinimums(CoSCContractOverageMinimums contractOverageMinimums);
        [Obsolete("This method is deprecated. Do not use in production code.")]
        void UpdateOverageMinimumStatus(int ContractOverageMinimumID, bool Active);
        /// <summary>
        /// Deletes by contract ID rather than by minimum ID, so all overage minimums for the
        /// contract go together.
        /// </summary>
        void DeleteOverageMinimum(int lContractID);
        bool IsOverageMinimumRecordExists(int lContractID);

        void InsertIntoOverageMinimumDetails(CoSCContractOverageMinimumDetails contractOverageMinimumDetails);
        /// <summary>
        /// Meter groups hang off the details, so both are removed together for the contract to
        /// avoid leaving orphaned groups.
        /// </summary>
        void DeleteAllOverageMinimumDetailsWithMeterGroup(int contractID);
        bool IsOverageMinimumDetailsExists(int contractID);

        void InsertIntoOverageMinimumMeterGroups(CoSCContractOverageMinimumMeterGroups contractOverageMinimumMeterGroups);
        void DeleteOverageMinimumMeterGroup(int meterGroupID);
   }

    public interface IWarehouseStore
    {
        DG.EA.BL.DataModel.WarehouseBinDetailModel RetrieveWareHouseBinDetails(int warehouseID, int binID);
    }


}

namespace DG.EA.BL.Interfaces
{
	/// <summary>
	/// MinimumTypeID and OverageMinimumDetails replace the deprecated Amount, OverageTypeID and
	/// Active; new code should set only the non-obsolete members.
	/// </summary>
	public interface ICoSCContractOverageMinimums
	{
		int ContractID { get; set; }

		[Obsolete("This property is deprecated. Do not use in production code.")]
		currency Amount { get; set; }

		[Obsolete("This property is deprecated. Do not use in production code.")]
		int OverageTypeID { get; set; }

		[Obsolete("This property is deprecated. Do not use in production code.")]
		bool Active { get; set; }

        int MinimumTypeID { get; set; }

        CoCollection<CoSCContractOverageMinimumDetails> OverageMinimumDetails { get; set; }

		void Load(Results rs);
		bool IsRecordExists(int contractID);
		/// <summary>
		/// Save inserts and Update changes an existing row; call IsRecordExists first to choose
		/// between them, or the same contract may be inserted twice.
		/// </summary>
		void Save(int contractID);
		void Update(int contractID);

		[Obsolete("This method is deprecated. Do not use in production code.")]
		void UpdateStatus();
		void Delete(int contractID);
    }

    public interface ICoShEntryTypes
    {
        bool IsBeingReferenced(int entrTypeID);
    }

	public interface ISCBillingCycle
	{
        /// <summary>
        /// Gets the total amount to bill by qSCMeterUsageForBilling for the specific BillingGLID (Service Contract Base RateGL ID)
        /// </summary>
        /// <param name="billingGLID"> Service Contract Base RateGL ID</param>
        /// <param name="branchID">The branch to which service calls belong to, </param>
        /// <param name="contractID">Service Contract ID</param>
        /// <param name="fromDate">Start date of the time period to check</param>
        /// <param name="toDate">End date of the time period to check</param>
        /// <returns>The Total Amount to bill</returns>
        double GetTotalAmountInBillingTimePeriod(int billingGLID, int branchID, int contractID, DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Gets the total amount accrued by qSCMeterUsageForBilling for the specific BillingGLID (Service Contract Base RateGL ID)
        /// </summary>
        /// <param name="billingGLID"> Service Contract Base RateGL ID</param>
        /// <param name="branchID">The branch to which service calls belong to, </param>
        /// <param name="contractID">Service Contract ID</param>
        /// <param name="fromDate">Start date of the time period to check</param>
        /// <param name="toDate">End date of the time period to check</param>
        /// <returns>The Total accrued amount</returns>
        double GetTotalAmountInAccruedTimePeriod(int billingGLID, int branchID, int contractID, DateTime fromDate, DateTime toDate);
    }

    public interface ISCDistributionCodeService
	{
        /// <summary>
        /// The generated code is based on the contract number, which is why
        /// ReplaceDistributionCodeNames must run whenever that number changes.
        /// </summary>
        string GenerateDistributionCode(Consts.enumCustomDistributionType eForType, string contractNumber);
        void ReplaceDistributionCodeNames(string oldContractNumber, string newContractNumber);
    }
}

namespace DG.EA.BL.ItemTransactionHistory.Ports
{
    /// <summary>
    /// Port service class that will get the latest sales transaction info for the specified item
    /// </summary>
    public interface IItemSalesTransactionService
    {

        /// <summary>
        /// A null transdate is allowed by the signature; callers must handle a null or empty
        /// TransactionInfo for items with no sales history.
        /// </summary>
        services.ItemSalesTransactionService.TransactionInfo GetLastTransaction(DateTime? transdate);
    }

    /// <summary>
    /// Port service class to get Item or associated contract item yield information
    /// </summary>
    public interface IItemYieldService
    {
        int Yield { get; }
        int? UsageMeterTypeId { get; }
        string UsageMeterType { get; }
        /// <summary>
        /// Compared against Yield to judge whether an item met its expected output; for example, a
        /// Yield of 10000 with 0.8 here gives a threshold of 8000.
        /// </summary>
        double MinimumYieldPercentage { get; }

        services.ItemYieldService.YieldInformation GetYieldInformation();
    }

    public interface IMeterReadingService
    {
        /// <summary>
        /// Returns null when no reading can be given for the date; a null metertypeid is passed
        /// through as is, so callers must not treat null as zero.
        /// </summary>
        int? GetMeterReadingForDate(DateTime date, int? metertypeid);

        /// <summary>
        /// Usage is returned as a plain int over the start-to-end range, so callers are responsible
        /// for passing start no later than end.
        /// </summary>
        int GetUsage(DateTime start, DateTime end, int? metertypeid);
    }
}

namespace DG.EA.BL.Sales.domain.ports
{

    internal interface IShipment
    {
        decimal Freight { get; }
        string IsoCurrencyCode { get; }
        /// <summary>
        /// Freight is held in the shipment currency; this rate converts it, so Freight and
        /// ConversionRate must come from the same shipment.
        /// </summary>
        decimal ConversionRate { get; }
        string Code { get; }

    }
}

namespace DG.EA.BL.Sales.ports
{
	public interface IDictionaryDataStore<T, U>
	{
		IDictionary<T, U> Get();
		void Set(IDictionary<T, U> data);
	}

    public interface ISalesOrderCurrencyModel
    {
        string SONumber { get; set;  }
        decimal Freight { get; set; }
        List<DG.EA.BL.Sales.DTOs.SalesOrderDetailCurrencyModel> Details { get; set; }
        List<DG.EA.BL.Sales.DTOs.SalesOrderTaxDetailCurrencyModel> TaxDetails { get; set; }
    }

    public interface ISalesOrderCurrencyService
    {
        void Save(DG.EA.BL.Sales.DTOs.SalesOrderCurrencyModel model);

        DG.EA.BL.Sales.DTOs.SalesOrderCurrencyModel Load(string SONumber);
    }

    interface ISalesOrderDetailCurrencyModel
    {
        string SONumber { get; set; }
        int DetailID { get; set; }
        decimal Price { get; set; }
        decimal Amount { get; set; }
        decimal DisplayAmount { get; set; }
    }

    interface ISalesOrderTaxDetailCurrencyModel
    {
        string SONumber { get; set; }
        int DetailID { get; set; }
        string Key { get; set; }
        decimal Amount { get; set; }
        decimal CalcBasis { get; set; }
        decimal NRAmount { get; set; }
        decimal NonTaxed { get; set; }
        decimal OrigBasis { get; set; }
        decimal Taxed { get; set; }
    }
}


namespace DG.EA.BL.ports
{
    interface ICommand<in Tin>
    {
        void Execute(Tin t);
    }

    interface IMap<in TIn, out TOut>
    {
        TOut Map(TIn input);
    }

    interface IQuery<out Tout>
    {
        Tout Execute();
    }

    interface IQuery<in TIn, out TOut>
    {
        TOut Execute(params TIn[] selector);
    }

    interface InPlaceMap<in TIn, out TOut>
    {
        TOut InPlaceMap(TIn input);
    }
}

namespace privilix.mivonex.bl.currency
{
    using privilix.mivonex.common;

    public interface ICurrencyExchangeService
    {
        /// <summary>
        /// Returns null when no rate is available for the pair and date; callers must not
        /// substitute 1 unless the two currencies are the same.
        /// </summary>
        decimal? GetExchangeRate(Currency from, Currency to, DateTime date);
    }

    interface ICurrencyExchangeServiceDependencies
    {
        /// <summary>
        /// Unlike the public service, this returns a non-nullable decimal, so the service layer
        /// decides how a missing database rate maps to null.
        /// </summary>
        decimal GetExchangeRateFromDatabase(string fromIsoCode, string toIsoCode, DateTime date);
    }

    interface IGainLossJournalServiceDependencies
    {
        void PostJournal(CoGLJournal journal);
        int GetDefaultBalanceSheetGroupId();
        /// <summary>
        /// The date period must be resolved first and then passed to GetPostPeriod, because the
        /// post period is looked up from the date period, not from the date.
        /// </summary>
        int GetDatePeriod(DateTime date);
        int GetPostPeriod(int datePeriod);
    }

    interface IGainLossServiceDependencies
    {
        /// <summary>
        /// Each receipt carries its own date so gain or loss can be measured against the rate in
        /// effect on that receipt, not one rate for the whole voucher.
        /// </summary>
        IEnumerable<(DateTime Date, decimal Amount)> GetPOReceipts(int voucherId);
    }

    public interface IGlAccountManager
    {
        /// <summary>
        /// The AP account depends on the currency, while the gain/loss account below is a single
        /// account shared by all currencies.
        /// </summary>
        GeneralLedgerAccountModel GetApAccountForCurrency(Currency currency);

        GeneralLedgerAccountModel GetCurrencyGainLossAccount();
    }

    interface IGlAccountManagerDependencies
    {
        string ApGlAccountNumber { get; }
        string GainLossGlAccountNumber { get; }
        GeneralLedgerAccountModel LoadGlAccount(string number);
    }
}
