/*
 * Holds one billing and its contracts for a second billing phase. LoadForPhase2 reads a stored
 * procedure's chain of result sets into a tree of contracts, equipment, meter groups, meters, misc
 * charges and cycle charges, linking each child row to its parent by a 1-based detail position.
 * PopulateDistributions and its helpers gather amounts into distribution groups keyed by branch,
 * division, tax code and location, then flatten those groups into base, lease and overage
 * distributions, adding to each contract's TotalOfAllDistributions as they go. CalculateTax and
 * the minimum-billing methods then adjust Tax and Total. SaveForPhase2 writes the results back in
 * one transaction and checks that meter sums agree with their groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using DG.Utils.Conversion;
using General = DG.Utils.Conversion.General;

namespace DG.EA.BL
{
    /// <summary>
    /// Registers the class for COM under this ProgId, so COM clients can create it by that name
    /// instead of by its .NET type name.
    /// </summary>
    [ProgId("CoSCQBilling_NET.CoSCQBilling")]
    public class CoSCQBilling : CoSCBillingBase, ICoCollectable
    {
        private const string ME_NAME = "CoSCQBilling";

        public bool FinalTax { get; set; } = true;
        /// <summary>
        /// Tax on the whole billing. LoadForPhase2 reads it from the header row, CalculateTax
        /// replaces it with the tax engine's result, and SaveForPhase2 writes it back to the
        /// billing row.
        /// </summary>
        public currency Tax { get; set; } = 0;
        /// <summary>
        /// Key of the billing. LoadForPhase2 sets it from its argument, not from a column. Every
        /// WHERE clause and insert in SaveForPhase2 uses it, so a load must come before any save.
        /// </summary>
        public int BillingID { get; set; }

        // DIRECT ACCESS PROPERTIES

        public int ContractDetailID { get; set; }
        /// <summary>
        /// A plain wrapper over _cTotal. It is set from the header row on load, replaced by
        /// CalculateTax with distributions plus tax, and raised by each contract's unbilled overage
        /// minimum in the minimum-billing pass.
        /// </summary>
        public currency Total
        {
            get { return _cTotal; }
            set { _cTotal = value; }
        }

        private currency _cTotal = 0;

        public currency TotalDistributionAmount { get; set; } = 0;
        public int TermID { get; set; }
        public int SalesRepID { get; set; }
        public int GLID { get; set; }
        public int ARBranchID { get; set; }
        public int ChargeMethodID { get; set; }
        public int ChargeAccountID { get; set; }
        public int ProposalID { get; set; }
        public int ContractStatusID { get; set; }
        /// <summary>
        /// Derived once on load as Total minus Tax. Nothing in this class recomputes it when
        /// CalculateTax later changes either value.
        /// </summary>
        public currency UntaxedTotal { get; set; } = 0;

        public string Description { get; set; } = string.Empty;
        public string PONumber { get; set; } = string.Empty;
        public string MailToAttn { get; set; } = string.Empty;
        public string MailToName { get; set; } = string.Empty;
        public string MailToAddress { get; set; } = string.Empty;
        public string MailToCity { get; set; } = string.Empty;
        public string MailToState { get; set; } = string.Empty;
        public string MailToZip { get; set; } = string.Empty;
        public string MailToCountry { get; set; } = string.Empty;
        /// <summary>
        /// The ShipTo fields also serve as the fallback tax address. The distribution methods copy
        /// them, with CustomerID as the location ID, when equipment has no location or when
        /// individual tax codes are off and the DGI engine is enabled.
        /// </summary>
        public string ShipToAttn { get; set; } = string.Empty;
        public string ShipToName { get; set; } = string.Empty;
        public string ShipToAddress { get; set; } = string.Empty;
        public string ShipToCity { get; set; } = string.Empty;
        public string ShipToState { get; set; } = string.Empty;
        public string ShipToZip { get; set; } = string.Empty;
        public string ShipToCountry { get; set; } = string.Empty;



        /// <summary>
        /// These three start as IDNull rather than zero, and the load does not set them.
        /// </summary>
        public int ReportDefinitionGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int SendMethodID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int SendContactID { get; set; } = DG.DB.Utils.Basic.IDNull;



        /// <summary>
        /// Created lazily by GetTaxStates and rebuilt from scratch by every GetTaxCodeIDString
        /// call, so its entries always reflect the most recent tax-code scan of the contracts.
        /// </summary>
        private List<TaxStateHolder> _colTaxStateHolders;


        //-----------------------------
        // READ-ONLY/READ-WRITE ACCESSORS
        //-----------------------------

        public override IBaseDetails BaseDetails
        {
            // Any read of BaseDetails throws NotImplementedException. Code that works through the
            // base class must not rely on this property for this billing type.
            get { throw new NotImplementedException("Details not implemented."); }
        }

        public override int TransactionTypeID
        {
            // Always reports the fixed transaction type 9. Assigning a value throws instead of
            // storing it.
            get { return 9; }
            set { throw new NotImplementedException("TransactionTypeID Set is not implemented."); }
        }

        public override string ReferenceNumber
        {
            // This billing has no reference number of its own, so the getter always returns an
            // empty string.
            get { return ""; }
        }

        /// <summary>
        /// Null until LoadForPhase2 reaches the contract result set. Most methods here index
        /// Contracts without a null check, so they need a completed load first.
        /// </summary>
        private CoSCBillingContracts _Contracts;
        public override CoSCBillingContracts Contracts
        {
            get { return _Contracts; }
            // The setter is internal, so code outside this assembly cannot swap in a different
            // contract collection.
            internal set { _Contracts = value; }
        }

        /// <summary>
        /// This selects a certain subclass of billingcontract to return 
        /// </summary>
        /// <returns></returns>
        public CoSCBillingContract CreateBillingContract()
        {
            // The single place where the load builds contract objects, so every entry in Contracts
            // is a plain CoSCBillingContract.
            return new CoSCBillingContract();
        }

        /// <summary>
        /// This is a special method to be call from the EA server billing report printout method e.g. DBILLS and which passes OutBillHeaderIDs to the report. 
        /// "Load from the middle".
        /// 
        /// Gets billing data from Billing and all Billing charges tables (against parent contract) in a form usable by report print processes. 
        /// </summary>
        /// <param name="iBillingID">The BillingID to load data for.</param>
        /// <param name="sContractNumber">Populated with the Contract Number associated with this BillingID</param>
        public void LoadForPhase2(int iBillingID, ref string sContractNumber)
        {
            Results oRs = null;
            Command oCmd = new Command();
            // The procedure returns a chain of result sets. Each region below calls NextResults
            // once and reads exactly one set, so the order of the regions must match the order in
            // which the procedure returns its sets.
            oCmd.SetProcedure("SC_Billing_LoadForPhase2", 1);
            oCmd.AddInt("@vi_BillingID", iBillingID);
            // When the command returns no results, nothing below runs. The properties and
            // Contracts then keep whatever values they held before the call, and sContractNumber
            // is left unchanged.
            if (Connection.ExecuteCommandWithRs(oCmd, out oRs))
            {
                #region Misc Billing
                BillingID = iBillingID;
                // LocationID is filled from the CustomerID column, so on load it holds the same
                // value as CustomerID on the next line.
                LocationID = oRs.FieldValueInt("CustomerID");
                CustomerID = oRs.FieldValueInt("CustomerID");
                BillToID = oRs.FieldValueInt("BillToID");
                Description = oRs.FieldValueString("Description");
                PONumber = oRs.FieldValueString("PONumber");
                TermID = oRs.NZFieldValueInt("TermID");
                SalesRepID = oRs.NZFieldValueInt("SalesRepID");
                MailToAttn = oRs.FieldValueString("MailToAttn");
                MailToName = oRs.FieldValueString("MailToName");
                MailToAddress = oRs.FieldValueString("MailToAddress");
                MailToCity = oRs.FieldValueString("MailToCity");
                MailToState = oRs.FieldValueString("MailToState");
                MailToZip = oRs.FieldValueString("MailToZip");
                MailToCountry = oRs.FieldValueString("MailToCountry");
                ShipToAttn = oRs.FieldValueString("ShipToAttn");
                ShipToName = oRs.FieldValueString("ShipToName");
                ShipToAddress = oRs.FieldValueString("ShipToAddress");
                ShipToCity = oRs.FieldValueString("ShipToCity");
                ShipToState = oRs.FieldValueString("ShipToState");
                ShipToZip = oRs.FieldValueString("ShipToZip");
                ShipToCountry = oRs.FieldValueString("ShipToCountry");
                Taxable = oRs.FieldValueBool("Taxable");
                ChargeMethodID = oRs.NZFieldValueInt("ChargeMethodID");
                ChargeAccountID = oRs.NZFieldValueInt("ChargeAccountID");
                GLID = oRs.FieldValueInt("GLID");
                BranchID = oRs.NZFieldValueInt("BranchID");
                ARBranchID = oRs.NZFieldValueInt("ARBranchID");
                Tax = oRs.FieldValueCurrency("Tax");
                Total = oRs.FieldValueCurrency("Total");
                // UntaxedTotal is derived rather than read. With Total 115 and Tax 15 it becomes
                // 100.
                UntaxedTotal = Total - Tax;
                ProposalID = oRs.NZFieldValueInt("ProposalID");
                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   CONTRACTS
                ///////////////////////////////////////////////////////////////
                #region Contracts
                oRs.NextResults();

                // A new collection is built on every load, so calling LoadForPhase2 again discards
                // the earlier contracts along with all their equipment, meters and charges.
                _Contracts = new CoSCBillingContracts();
                // Each contract row's position in this set becomes its index in Contracts. Every
                // later set finds its contract through Contracts[ContractDetailID - 1], so the
                // procedure must number contracts 1, 2, 3 in the order it returns them.
                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractToadd = CreateBillingContract();
                    oContractToadd.ContractID = oRs.FieldValueInt("ContractID");
                    oContractToadd.ContractNumber = oRs.FieldValueString("ContractNumber");
                    // Overwritten for every contract row, so the caller ends up with the number of
                    // the last contract returned.
                    sContractNumber = oContractToadd.ContractNumber;
                    oContractToadd.StartDateEx = oRs.FieldValueDateTime("StartDate");
                    // A null expiry date is replaced with the SQL Server maximum date. The
                    // comparisons against ExpDateEx later in this load (the equipment credit
                    // cut-off and the final-cycle test) then see a far-future date instead of the
                    // null date.
                    oContractToadd.ExpDateEx = (oRs.NZFieldValueDateTime("ExpDate") == Basic.DateNull ? Consts.SQLSERVER_MAX_DATE : oRs.FieldValueDateTime("ExpDate"));
                    oContractToadd.IssueCredit = oRs.FieldValueBool("IssueCredit");
                    oContractToadd.ContractDetailID = oRs.FieldValueInt("ContractDetailID");
                    oContractToadd.PONumber = oRs.FieldValueString("PONumber");
                    oContractToadd.TaxCodeID = oRs.NZFieldValueInt("TaxCodeID");
                    oContractToadd.TaxExemptCodeID = oRs.NZFieldValueInt("TaxExemptCodeID");
                    oContractToadd.Taxable = oRs.NZFieldValueBool("Taxable");
                    oContractToadd.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    // Stored to-dates are moved one day later, so in memory each range runs up to
                    // but not including its to-date. A cycle ending on day 30 holds day 31 here.
                    // SaveForPhase2 subtracts the day again when it inserts meter cycle charges.
                    oContractToadd.BaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BaseToDate"), 1);
                    oContractToadd.NonAdjustedBaseLastBillingDate = oRs.NZFieldValueDateTime("NonAdjustedBaseLastBillingDate");
                    oContractToadd.NonAdjustedBaseNextBillingDate = oRs.NZFieldValueDateTime("NonAdjustedBaseNextBillingDate");
                    oContractToadd.BaseCyclesBilled = oRs.FieldValueInt("BaseCyclesBilled");
                    oContractToadd.AllBaseCyclesBilled = oRs.FieldValueDouble("AllBaseCyclesBilled");
                    oContractToadd.ProrateBillNowBase = oRs.FieldValueBool("ProrateBillNow");
                    oContractToadd.ProrateBillNowOverages = oRs.FieldValueBool("ProrateBillNowOverages");
                    // Base cycles are billed when at least one cycle was billed or a prorated
                    // bill-now is flagged. Zero cycles with prorate on gives true; zero cycles
                    // with prorate off gives false. PopulateDistributions and the final-cycle test
                    // in PopulateDistributionsForOverages both read this flag.
                    oContractToadd.BillBaseCycles = oContractToadd.BaseCyclesBilled > 0 || oContractToadd.ProrateBillNowBase;


                    oContractToadd.BaseCycleMonths = oRs.NZFieldValueInt("BaseCycleMonths");
                    oContractToadd.BaseCycleDays = oRs.NZFieldValueForceInt("BaseCycleDays");
                    // The contract's base cycle length is kept twice: as the separate month and
                    // day fields, and as a CoSCBillingCycle object built from the same two values.
                    oContractToadd.BaseBillingCycle = new CoSCBillingCycle();
                    oContractToadd.BaseBillingCycle.Months  = oContractToadd.BaseCycleMonths;
                    oContractToadd.BaseBillingCycle.Days  = oContractToadd.BaseCycleDays;
                    oContractToadd.BaseBillingStartDate = oRs.NZFieldValueDateTime("BaseBillingStartDate");
                    oContractToadd.BaseBilledThruDate = oRs.NZFieldValueDateTime("BaseBilledThruDate");
                    oContractToadd.SumIndividualBaseRates = oRs.FieldValueBool("SumIndividualBaseRates");
                    oContractToadd.BaseBillingTypeID = oRs.FieldValueInt("BaseBillingTypeID");
                    oContractToadd.BaseAmount = oRs.FieldValueCurrency("BaseAmount");
                    // Starts at zero and is not read from the result set. It is saved as-is by
                    // SaveForPhase2 and added into the contract's Amount there.
                    oContractToadd.MGBaseAmount = 0;
                    oContractToadd.DiscAmount = oRs.FieldValueCurrency("DiscAmount");
                    oContractToadd.BillForServices = oRs.FieldValueBool("BillForServices");
                    oContractToadd.BaseEarnedAmount = oRs.FieldValueCurrency("BaseEarnedAmount");
                    oContractToadd.DiscountEarnedAmount = oRs.FieldValueCurrency("DiscountEarnedAmount");
                    oContractToadd.MinimumBilling = oRs.FieldValueCurrency("MinimumBilling");
                    oContractToadd.OverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate"); 
                    oContractToadd.OverageToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("OverageToDate"), 1);


                    oContractToadd.NonAdjustedOverageLastBillingDate = oRs.NZFieldValueDateTime("NonAdjustedOverageLastBillingDate");
                    oContractToadd.NonAdjustedOverageNextBillingDate = oRs.NZFieldValueDateTime("NonAdjustedOverageNextBillingDate");
                    oContractToadd.OverageCyclesBilled = oRs.FieldValueInt("OverageCyclesBilled");
                    // Same rule as for base cycles, driven by overage cycles billed or prorated
                    // bill-now for overages. When this is false, SaveForPhase2 writes zero copy
                    // counts for every meter group and the minimum-billing pass bills no minimum
                    // for the contract.
                    oContractToadd.BillOverageCycles =  oContractToadd.OverageCyclesBilled > 0 || oContractToadd.ProrateBillNowOverages;
                    oContractToadd.OverageCycleMonths = oRs.NZFieldValueInt("OverageCycleMonths");
                    oContractToadd.OverageCycleDays = oRs.NZFieldValueForceInt("OverageCycleDays");
                    oContractToadd.OverageBillingCycle = new CoSCBillingCycle();
                    oContractToadd.OverageBillingCycle.Months = oContractToadd.OverageCycleMonths;
                    oContractToadd.OverageBillingCycle.Days = oContractToadd.OverageCycleDays;
                    oContractToadd.OverageBillingStartDate = oRs.NZFieldValueDateTime("OverageBillingStartDate");
                    oContractToadd.OverageBilledThruDate = oRs.NZFieldValueDateTime("OverageBilledThruDate");
                    oContractToadd.IsBaseBillingWithSeparateOvgBillToBilling = oRs.FieldValueBool("IsBaseBillingWithSeparateOvgBillToBilling");
                    
                    // When this flag is set, the overage window comes from the OvgBillTo columns
                    // and replaces the one read a few lines above. The same flag later switches
                    // the meter groups' used covered copies and the meters' counted copies to
                    // their OvgBillTo columns.
                    if(oContractToadd.IsBaseBillingWithSeparateOvgBillToBilling)
                    {
                        oContractToadd.OverageFromDate = oRs.NZFieldValueDateTime("OvgBillToOverageFromDate");
                        oContractToadd.OverageToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("OvgBillToOverageToDate"), 1);
                    }
                    

                    // The contract-level misc charge total and its description are read as stored.
                    // They are written back unchanged by SaveForPhase2 and added into the contract
                    // Amount.
                    oContractToadd.MiscChargeAmount = oRs.FieldValueCurrency("MiscChargeAmount");
                    oContractToadd.MiscChargeDescription = oRs.FieldValueString("MiscChargeDescription");
                    oContractToadd.ContractAdjCodeID = oRs.NZFieldValueInt("ContractAdjCodeID");
                    oContractToadd.ContractAdjDescription = oRs.NZFieldValueString("ContractAdjDescription");
                    oContractToadd.ContractAdjBaseAmount = oRs.NZFieldValueCurrency("ContractAdjBaseAmount");
                    oContractToadd.ContractAdjBaseGLID = oRs.NZFieldValueInt("ContractAdjBaseGLID");
                    oContractToadd.ContractAdjBaseDeptID = oRs.NZFieldValueInt("ContractAdjBaseDeptID");
                    oContractToadd.ContractAdjBaseTaxFlagID = oRs.FieldValueInt("ContractAdjBaseTaxFlagID");
                    oContractToadd.ContractAdjBaseTaxFlag = oRs.FieldValueInt("ContractAdjBaseTaxFlag");
                    oContractToadd.ContractAdjOverageAmount = oRs.NZFieldValueCurrency("ContractAdjOverageAmount");
                    oContractToadd.ContractAdjOverageGLID = oRs.NZFieldValueInt("ContractAdjOverageGLID");
                    oContractToadd.ContractAdjOverageDeptID = oRs.NZFieldValueInt("ContractAdjOverageDeptID");
                    oContractToadd.ContractAdjOverageTaxFlagID = oRs.FieldValueInt("ContractAdjOverageTaxFlagID");
                    oContractToadd.ContractAdjOverageTaxFlag = oRs.FieldValueInt("ContractAdjOverageTaxFlag");

                    oContractToadd.ContractAdjBaseRate  = oRs.NZFieldValueCurrency("ContractAdjBaseRate");
                    oContractToadd.ContractAdjBasePercent  = oRs.NZFieldValueDouble("ContractAdjBasePercent");
                    oContractToadd.ContractAdjBaseMaximumFee  = oRs.NZFieldValueCurrency("ContractAdjBaseMaximumFee");
                    oContractToadd.ContractAdjBaseMinimumFee  = oRs.NZFieldValueCurrency("ContractAdjBaseMinimumFee");
                    oContractToadd.ContractAdjOverageRate  = oRs.NZFieldValueCurrency("ContractAdjOverageRate");
                    oContractToadd.ContractAdjOveragePercent  = oRs.NZFieldValueDouble("ContractAdjOveragePercent");
                    oContractToadd.ContractAdjOverageMinimumFee  = oRs.NZFieldValueCurrency("ContractAdjOverageMinimumFee");
                    oContractToadd.ContractAdjOverageMaximumFee = oRs.NZFieldValueCurrency("ContractAdjOverageMaximumFee");

                    // These switches steer PopulateDistributionsForBaseAndLease. Individual tax
                    // codes make each equipment's own tax code and address count, and summing
                    // flags decide between per-equipment groups and a single contract-level group.
                    oContractToadd.UseIndividualTaxCodes = oRs.FieldValueBool("UseIndividualTaxCodes");
                    oContractToadd.LeaseAmount = oRs.NZFieldValueCurrency("LeaseAmount");
                    oContractToadd.LeaseDeptID = oRs.NZFieldValueInt("LeaseDeptID");
                    oContractToadd.LeaseGLID = oRs.NZFieldValueInt("LeaseGLID");
                    oContractToadd.LeaseTaxFlagID = oRs.NZFieldValueInt("LeaseTaxFlagID");
                    oContractToadd.LeaseTaxFlag = oRs.NZFieldValueInt("LeaseTaxFlag");
                    oContractToadd.LeaseSumIndividualAmounts = oRs.FieldValueBool("LeaseSumIndividualAmounts");
                    oContractToadd.LeaseUseIndividualTaxCodes = oRs.FieldValueBool("LeaseUseIndividualTaxCodes");
                    oContractToadd.BranchID = oRs.NZFieldValueInt("BranchID");
                    oContractToadd.DivisionID = oRs.NZFieldValueInt("DivisionID");
                    oContractToadd.BalanceSheetGroupID = oRs.FieldValueInt("BalanceSheetGroupID");
                    oContractToadd.LeaseDivisionID = oRs.NZFieldValueInt("LeaseDivisionID");
                    oContractToadd.LeaseBalanceSheetGroupID = oRs.NZFieldValueInt("LeaseBalanceSheetGroupID");
                    oContractToadd.BaseDistCodeID = oRs.NZFieldValueInt("BaseDistCodeID");
                    oContractToadd.Accrual = oRs.FieldValueBool("Accrual");
                    oContractToadd.ExpCopies = oRs.FieldValueDouble("ExpCopies");
                    // Starts at zero because the meter set below adds each meter's
                    // DifferenceCopies into it.
                    oContractToadd.Copies = 0;
                    oContractToadd.ExtendedTypeID = oRs.NZFieldValueInt("ExtendedTypeID");
                    oContractToadd.UseContractMinimums = oRs.NZFieldValueBool("UseContractMinimums");

                    // Marks a contract whose base is billed up to the day before expiry while its
                    // overage range ends on ExpDateEx. For example, with ExpDateEx on day 100,
                    // base billed through day 99 and an overage to-date of day 100 (day 99 plus
                    // one), the flag is set. PopulateDistributionsForOverages then routes meter
                    // base amounts into base groups for such a contract.
                    if (oContractToadd.BaseBilledThruDate == oContractToadd.ExpDateEx.AddDays(-1)
                        && oContractToadd.OverageToDate == oContractToadd.ExpDateEx)
                    {
                        oContractToadd.FinalOverageCycleWithNoStandardBaseCycle = true;
                    }


                    //It is assumed that I will load the Contracts in order below so that they match up with their parent Contracts, which are already in collections. If I am wrong, I will correct it, but if not I can optimize by removing the other search for the Contract.


                    oContractToadd.CountOfParentEquipment = 0;

                    // Contracts are added in row order, and this order is the index scheme every
                    // later result set depends on.
                    Contracts.Add(oContractToadd);

                    oContractToadd = null;
                    oRs.MoveNext();
                }
                #endregion Contracts

                ///////////////////////////////////////////////////////////////
                ///                   Base Cycles
                ///////////////////////////////////////////////////////////////
                #region BaseCycles
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    // Contracts are found by position, not by ID: ContractDetailID 1 maps to
                    // Contracts[0]. A cycle row for a detail number that was never loaded falls
                    // outside the list.
                    CoSCBillingContract oContract = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];

                    // Built as a billing-type charge from the row's cycle length, rate period and
                    // unadjusted range. The adjusted range and amounts set just below come from
                    // separate columns.
                    CoSCBillingContractBaseCycleCharge oBaseCycleCharge = new CoSCBillingContractBaseCycleCharge(oContract,
                        CoSCBillingContractBaseCycleCharge.enumType.enBilling,
                        oRs.NZFieldValueInt("BaseBillingCycleMonths"),
                        oRs.NZFieldValueInt("BaseBillingCycleDays"),
                        oRs.NZFieldValueInt("BaseRatePeriod"),
                 (CoSCContract.enumBaseRatePeriodType)oRs.NZFieldValueInt("BaseRatePeriodType"),
                    oRs.NZFieldValueDateTime("NonAdjustedBaseFromDate"),
                    oRs.NZFieldValueDateTime("NonAdjustedBaseToDate"),
                    oRs.NZFieldValueDateTime("BaseBillingStartDate"));

                    oBaseCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oBaseCycleCharge.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    // Same one-day shift as the contract dates, so cycle ranges compare against
                    // contract ranges with the same exclusive end.
                    oBaseCycleCharge.BaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BaseToDate"), 1);
                    oBaseCycleCharge.BaseAmount = oRs.FieldValueCurrency("BaseAmount");
                    oBaseCycleCharge.NonAdjustedBaseAmount = oRs.FieldValueCurrency("NonAdjustedBaseAmount");
                    oBaseCycleCharge.LeaseAmount = oRs.FieldValueCurrency("LeaseAmount");
                    oBaseCycleCharge.NonAdjustedLeaseAmount = oRs.FieldValueCurrency("NonAdjustedLeaseAmount");

                    // Each cycle charge is attached to the contract located by its detail number,
                    // so cycles for one contract may arrive in any interleaving with others.
                    oContract.BaseCycleCharges.Add(oBaseCycleCharge);

                    oBaseCycleCharge = null;
                    oContract = null;
                    oRs.MoveNext();
                }

                #endregion Base Cycle Load

                ///////////////////////////////////////////////////////////////
                ///                   MISC
                ///////////////////////////////////////////////////////////////
                #region Misc
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    // Misc charges keep their result order within their contract. The misc-cycle
                    // set later finds them by ContractMiscChargeDetailID - 1, so that ID must
                    // equal the charge's 1-based position among its contract's charges.
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingContractMiscCharge oMiscCharge = new CoSCBillingContractMiscCharge();
                    oMiscCharge.ID = oRs.FieldValueID("BillingContractMiscChargeID");
                    oMiscCharge.ContractMiscChargeID = oRs.NZFieldValueInt("ContractMiscChargeID");
                    oMiscCharge.ChargeCode = oRs.NZFieldValueString("MiscChargeCode");
                    oMiscCharge.ChargeCodeDescription = oRs.NZFieldValueString("MiscChargeCodeDescription");
                    oMiscCharge.Description = oRs.NZFieldValueString("Description");
                    oMiscCharge.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    // Unlike the cycle charges, a misc charge's own base and overage to-dates are
                    // stored exactly as read, without the extra day.
                    oMiscCharge.BaseToDate = oRs.NZFieldValueDateTime("BaseToDate");
                    oMiscCharge.OverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate");
                    oMiscCharge.OverageToDate = oRs.NZFieldValueDateTime("OverageToDate");
                    oMiscCharge.ChargeCodeID = oRs.NZFieldValueInt("MiscChargeCodeID");
                    oMiscCharge.Description = oRs.NZFieldValueString("Description");
                    oMiscCharge.Quantity = oRs.NZFieldValueDouble("Quantity");
                    oMiscCharge.Rate = oRs.NZFieldValueDouble("Rate");
                    // The raw integers are cast straight to the bill-with and frequency enums. A
                    // value with no matching member still casts and is carried through as a bare
                    // number.
                    oMiscCharge.BillWithID = (MiscChargeBillWiths)oRs.NZFieldValueInt("BillWithID");
                    oMiscCharge.BillFrequencyID = (MiscChargeBillFrequencies)oRs.NZFieldValueInt("BillFrequencyID");
                    oMiscCharge.GLID = oRs.NZFieldValueInt("GLID");
                    oMiscCharge.DeptID = oRs.NZFieldValueInt("DeptID");
                    oMiscCharge.BranchID = oRs.NZFieldValueInt("BranchID");
                    oMiscCharge.DivisionID = oRs.NZFieldValueInt("DivisionID");
                    oMiscCharge.BalanceSheetGroupID = oRs.NZFieldValueInt("BalanceSheetGroupID");
                    oMiscCharge.TaxCodeID = oRs.NZFieldValueInt("TaxCodeID");
                    oMiscCharge.TaxExemptCodeID = oRs.NZFieldValueInt("TaxExemptCodeID");
                    oMiscCharge.Taxable = oRs.NZFieldValueBool("Taxable");
                    oMiscCharge.LocationID = oRs.NZFieldValueInt("LocationID");
                    oMiscCharge.Address = oRs.FieldValueString("Address");
                    oMiscCharge.City = oRs.FieldValueString("City");
                    oMiscCharge.State = oRs.FieldValueString("State");
                    oMiscCharge.Zip = oRs.FieldValueString("Zip");
                    oMiscCharge.County = oRs.FieldValueString("County");
                    oMiscCharge.Country = oRs.FieldValueString("Country");
                    oMiscCharge.TaxFlagID = oRs.NZFieldValueInt("TaxFlagID");
                    oMiscCharge.TaxFlag = oRs.NZFieldValueInt("TaxFlag");
                    oMiscCharge.Amount = oRs.FieldValueCurrency("Amount");
                    oMiscCharge.Method = oRs.FieldValueInt("Method");
                    // IsSet records whether the column was NULL, so later code can tell an absent
                    // limit apart from the amount the NZ reader returns for it.
                    oMiscCharge.PercentMinimumAmountIsSet = !oRs.FieldValueIsNull("PercentMinimumAmount");
                    oMiscCharge.PercentMinimumAmount = oRs.NZFieldValueCurrency("PercentMinimumAmount");
                    oMiscCharge.PercentMaximumAmountIsSet = !oRs.FieldValueIsNull("PercentMaximumAmount");
                    oMiscCharge.PercentMaximumAmount = oRs.NZFieldValueCurrency("PercentMaximumAmount");

                    oContractHandle.MiscCharges.Add(oMiscCharge);

                    oMiscCharge = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion Misc

                ///////////////////////////////////////////////////////////////
                ///                   MISC CYCLES
                ///////////////////////////////////////////////////////////////
                #region MiscCycles
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];

                    //Go get the correct parent from the collection of Misc Charges
                    CoSCBillingContractMiscCharge oMiscChargeParent = oContractHandle.MiscCharges[oRs.FieldValueInt("ContractMiscChargeDetailID") - 1];

                    CoSCBillingContractMiscChargeCycleCharge oMiscChargeCycleCharge = new CoSCBillingContractMiscChargeCycleCharge();
                    oMiscChargeCycleCharge.ID = oRs.FieldValueID("BillingContractMiscChargeCycleChargeID");
                    oMiscChargeCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oMiscChargeCycleCharge.Quantity = oRs.FieldValueDouble("Quantity");
                    oMiscChargeCycleCharge.Rate = oRs.FieldValueDouble("Rate");
                    oMiscChargeCycleCharge.Amount = oRs.FieldValueCurrency("Amount");
                    oMiscChargeCycleCharge.NonAdjustedAmount = oRs.FieldValueCurrency("NonAdjustedAmount");
                    oMiscChargeCycleCharge.FromDate = oRs.FieldValueDateTime("FromDate");
                    // Misc cycle to-dates do get the one-day shift, unlike their parent charge's
                    // base and overage dates.
                    oMiscChargeCycleCharge.ToDate = Basic.DateAddDays(oRs.FieldValueDateTime("ToDate"), 1);
                    oMiscChargeCycleCharge.BillWithID = (MiscChargeBillWiths)oRs.FieldValueInt("BillWithID");

                    // The cycle is attached only to its parent misc charge. SaveForPhase2 writes
                    // cycles only for parents whose Method is 1.
                    oMiscChargeParent.CycleCharges.Add(oMiscChargeCycleCharge);

                    oMiscChargeCycleCharge = null;
                    oContractHandle = null;
                    oRs.MoveNext();

                }
                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   EQUIP
                ///////////////////////////////////////////////////////////////
                #region Equip
                oRs.NextResults();
                
                // Holds the list position of the most recent parent equipment row. A child row is
                // attached to that parent, so the procedure must return each child after its own
                // parent and before the next parent.
                int iLastInsertedParentEquipIndex = Consts.INDEX_INVALID;

                while (oRs.HasMoreRecords())
                {

                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];

                    // Created through the contract, so the equipment object is tied to its
                    // contract from the start.
                    CoSCBillingEquipment oEquipment = oContractHandle.CreateBillingEquipment();
                    oEquipment.EquipmentID = oRs.NZFieldValueInt("EquipmentID");
                    oEquipment.ItemID = oRs.NZFieldValueInt("ItemID");
                    oEquipment.StartDate = oRs.NZFieldValueDateTime("StartDate");
                    oEquipment.BillStartDate = oRs.NZFieldValueDateTime("BillStartDate");
                    oEquipment.EndDate = oRs.NZFieldValueDateTime("EndDate");
                    oEquipment.BillEndDate = oRs.NZFieldValueDateTime("BillEndDate");
                    //I need to extend the end date to BillEndDateEx to ensure that any overages are calculated across the complete extended range
                    oEquipment.SetStartAndEndDates(oContractHandle, oEquipment.StartDate, oEquipment.BillStartDate, oEquipment.EndDate, oEquipment.BillEndDate);
                    
                    // For contracts that issue credit, equipment whose extended bill end reaches
                    // ExpDateEx is cut back to that date with automatic end proration, and the
                    // extended dates are recomputed from the new end dates. With no expiry date,
                    // ExpDateEx is the maximum date and this rarely applies.
                    if (oContractHandle.IssueCredit && oEquipment.BillEndDateEx >= oContractHandle.ExpDateEx)
                    {
                        oEquipment.EndDate = oContractHandle.ExpDateEx;
                        oEquipment.BillEndDate = oContractHandle.ExpDateEx;
                        oEquipment.ProrateEndAutoCalc = true;
                        oEquipment.SetStartAndEndDates(oContractHandle, oEquipment.StartDate, oEquipment.BillStartDate, oEquipment.EndDate, oEquipment.BillEndDate);
                    }

                    // The proration flags are read after the date setup. For credit-cut equipment,
                    // ProrateEndAutoCalc set above stays as it is, while ProrateEnd comes from the
                    // row.
                    oEquipment.ProrateStart = oRs.FieldValueBool("ProrateStart");
                    oEquipment.ProrateEnd = oRs.FieldValueBool("ProrateEnd");
                    oEquipment.BillingEquipmentID = oRs.FieldValueInt("BillingEquipmentID");
                    oEquipment.BaseAmount = oRs.FieldValueCurrency("BaseAmount");
                    oEquipment.EquipmentDetailID = oRs.FieldValueInt("EquipmentDetailID");
                    oEquipment.ContractDetailID = oRs.FieldValueInt("ContractDetailID");
                    oEquipment.SCContractDetailID = oRs.FieldValueInt("SCContractDetailID");
                    oEquipment.ContractDetailTypeID = oRs.FieldValueInt("ContractDetailTypeID");
                    oEquipment.ParentBillingEquipmentID = oRs.NZFieldValueInt("ParentBillingEquipmentID");
                    oEquipment.ParentSCContractDetailID = oRs.NZFieldValueInt("ParentSCContractDetailID");

                    // Rows without a parent count as parent equipment, and the contract keeps the
                    // total.
                    if (oEquipment.ParentBillingEquipmentID == Basic.IDNull)
                    {
                        oContractHandle.CountOfParentEquipment++;
                    }

                    oEquipment.SCContractDetailInstance = oRs.FieldValueDouble("SCContractDetailInstance");
                    oEquipment.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    oEquipment.BillBaseFromDate = oRs.NZFieldValueDateTime("BillBaseFromDate");
                    // Equipment base, bill-base and overage to-dates all get the one-day shift so
                    // they line up with the contract's ranges.
                    oEquipment.BaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BaseToDate"), 1);
                    oEquipment.BillBaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BillBaseToDate"), 1);
                    oEquipment.OverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate");
                    oEquipment.OverageToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("OverageToDate"), 1);

                    oEquipment.PrevBaseFromDate = oRs.NZFieldValueDateTime("PrevBaseFromDate");
                    // The previous base period is shifted the same way as the current one.
                    oEquipment.PrevBaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("PrevBaseToDate"), 1);
                    oEquipment.PrevBaseAmount = oRs.FieldValueCurrency("PrevBaseAmount");
                    oEquipment.CurrentBaseAmount = oRs.FieldValueCurrency("CurrentBaseAmount");
                    oEquipment.BaseBillingTypeID = oRs.FieldValueInt("BaseBillingTypeID");
                    oEquipment.LocationID = oRs.FieldValueInt("LocationID");
                    oEquipment.Address = oRs.FieldValueString("Address");
                    oEquipment.City = oRs.FieldValueString("City");
                    oEquipment.State = oRs.FieldValueString("State");
                    oEquipment.Zip = oRs.FieldValueString("Zip");
                    oEquipment.Country = oRs.FieldValueString("Country");
                    oEquipment.LocationNotes = oRs.FieldValueString("LocationNotes");
                    oEquipment.TaxCodeID = oRs.NZFieldValueInt("TaxCodeID");
                    oEquipment.TaxExemptCodeID = oRs.NZFieldValueInt("TaxExemptCodeID");
                    oEquipment.Taxable = oRs.NZFieldValueBool("Taxable");
                    oEquipment.LeaseAmount = oRs.FieldValueCurrency("LeaseAmount");
                    oEquipment.DistTaxAmount = oRs.FieldValueCurrency("DistTaxAmount");
                    // Starts at zero and is not read from the result set.
                    oEquipment.DistMGBaseAmount = 0;
                    oEquipment.DistContractAdjBaseAmount = oRs.FieldValueCurrency("DistContractAdjBaseAmount");
                    oEquipment.Quantity = oRs.FieldValueDouble("Quantity");
                    oEquipment.UnitBaseAmount = oRs.FieldValueCurrency("UnitBaseAmount");
                    oEquipment.BaseDistCodeID = oRs.FieldValueInt("DistCodeID");
                    oEquipment.BranchID = oRs.NZFieldValueInt("BranchID");
                    oEquipment.DivisionID = oRs.NZFieldValueInt("DivisionID");
                    oEquipment.BalanceSheetGroupID = oRs.NZFieldValueInt("BalanceSheetGroupID");
                    oEquipment.LeaseDivisionID = oRs.NZFieldValueInt("LeaseDivisionID");
                    oEquipment.LeaseBalanceSheetGroupID = oRs.NZFieldValueInt("LeaseBalanceSheetGroupID");
                    // MeterCount and Copies start at zero because the meter set below increments
                    // them once per meter and by each meter's DifferenceCopies.
                    oEquipment.MeterCount = 0;
                    oEquipment.Copies = 0;
                    // When the billed-through date is null, the Initial column is used instead, so
                    // new equipment starts from its initial date. The overage and accrual dates on
                    // the next two lines follow the same rule.
                    oEquipment.BaseBilledThruDate = (oRs.NZFieldValueDateTime("BaseBilledThruDate") != Basic.DateNull ? oRs.NZFieldValueDateTime("BaseBilledThruDate") : oRs.NZFieldValueDateTime("BaseBilledThruDateInitial"));
                    oEquipment.OverageBilledThruDate = (oRs.NZFieldValueDateTime("OverageBilledThruDate") != Basic.DateNull ? oRs.NZFieldValueDateTime("OverageBilledThruDate") : oRs.NZFieldValueDateTime("OverageBilledThruDateInitial"));
                    oEquipment.BaseAccruedThruDate = (oRs.NZFieldValueDateTime("BaseAccruedThruDate") != Basic.DateNull ? oRs.NZFieldValueDateTime("BaseAccruedThruDate") : oRs.NZFieldValueDateTime("BaseAccruedThruDateInitial"));

                    oEquipment.IncludeOnInvoice = oRs.FieldValueBool("IncludeOnInvoice");

                    // Children point to their parent by list index rather than by object.
                    if (oEquipment.ParentBillingEquipmentID != Basic.IDNull)
                    {
                        oEquipment.ParentBillingEquipmentIndex = iLastInsertedParentEquipIndex;
                        // Guards the ordering rule. If the most recent parent is not the one named
                        // by ParentSCContractDetailID, the load stops with
                        // AssertionFailedException.
                        if (oContractHandle.Equipments[oEquipment.ParentBillingEquipmentIndex].SCContractDetailID != oEquipment.ParentSCContractDetailID)
                        {
                            throw new AssertionFailedException("Child is not linked to the correct parent.");
                        }
                        // A child adds its LeaseAmount into the parent's TotalLeaseAmount. With a
                        // parent lease of 50 and two children of 10 and 15, the parent ends at 75.
                        oContractHandle.Equipments[oEquipment.ParentBillingEquipmentIndex].TotalLeaseAmount += oEquipment.LeaseAmount;
                    }
                    else
                    {
                        // Count is read before the Add below, so it equals the index this parent
                        // will occupy in the contract's equipment list.
                        iLastInsertedParentEquipIndex = oContractHandle.Equipments.Count;

                        //Same value as lease here
                        oEquipment.TotalLeaseAmount = oEquipment.LeaseAmount;
                    }


                    // Children and parents share one list, so equipment detail numbers used by
                    // later sets count children too.
                    oContractHandle.Equipments.Add(oEquipment);
                    oContractHandle = null;
                    oRs.MoveNext();
                }
                #endregion Equip

                ///////////////////////////////////////////////////////////////
                ///                   Equipment Base Cycles
                ///////////////////////////////////////////////////////////////
                #region EquipmentBaseCycles

                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    // Equipment is found by EquipmentDetailID - 1 within the contract's list,
                    // which holds parents and children in load order.
                    CoSCBillingEquipment oEquipment = oContractHandle.Equipments[oRs.FieldValueInt("EquipmentDetailID") - 1];

                    CoSCBillingEquipmentBaseCycleCharge oBaseCycleCharge = new CoSCBillingEquipmentBaseCycleCharge(oContractHandle,
                        CoSCBillingEquipmentBaseCycleCharge.enumType.enBilling,
                        oRs.NZFieldValueInt("BaseBillingCycleMonths"),
                        oRs.NZFieldValueInt("BaseBillingCycleDays"),
                        oRs.NZFieldValueInt("BaseRatePeriod"),
                       (CoSCContract.enumBaseRatePeriodType)oRs.NZFieldValueInt("BaseRatePeriodType"),
                    oRs.NZFieldValueDateTime("NonAdjustedBaseFromDate"),
                    oRs.NZFieldValueDateTime("NonAdjustedBaseToDate"),
                    oRs.NZFieldValueDateTime("BaseBillingStartDate"));

                    oBaseCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oBaseCycleCharge.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    oBaseCycleCharge.BaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BaseToDate"), 1);
                    oBaseCycleCharge.BaseAmount = oRs.FieldValueCurrency("BaseAmount");
                    oBaseCycleCharge.NonAdjustedBaseAmount = oRs.FieldValueCurrency("NonAdjustedBaseAmount");
                    oBaseCycleCharge.LeaseAmount = oRs.FieldValueCurrency("LeaseAmount");
                    oBaseCycleCharge.NonAdjustedLeaseAmount = oRs.FieldValueCurrency("NonAdjustedLeaseAmount");
                    // The distribution type decides how PopulateDistributionsForBaseAndLease
                    // splits this cycle's amounts into lease, principal, interest or post-term
                    // lease groups.
                    oBaseCycleCharge.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)oRs.FieldValueInt("DistCodeDetailTypeID");
                    // Principal and interest are read only for interest-principal cycles. Other
                    // cycles keep whatever default the charge object starts with.
                    if (oBaseCycleCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                    {
                        oBaseCycleCharge.PrincipalAmount = oRs.FieldValueCurrency("PrincipalAmount");
                        oBaseCycleCharge.InterestAmount = oRs.FieldValueCurrency("InterestAmount");
                    }

                    oEquipment.BaseCycleCharges.Add(oBaseCycleCharge);

                    oBaseCycleCharge = null;
                    oEquipment = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   Equipment Misc
                ///////////////////////////////////////////////////////////////
                #region EquipmentMisc
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    // Equipment misc charges reuse the contract misc charge type but are keyed by
                    // ContractDetailMiscChargeID and saved to the equipment misc tables.
                    CoSCBillingEquipment oEquipmentHandle = oContractHandle.Equipments[oRs.FieldValueInt("EquipmentDetailID") - 1];
                    CoSCBillingContractMiscCharge oMiscCharge = new CoSCBillingContractMiscCharge();
                    oMiscCharge.ID = oRs.FieldValueID("BillingEquipmentMiscChargeID");
                    oMiscCharge.ContractDetailMiscChargeID = oRs.NZFieldValueInt("ContractDetailMiscChargeID");
                    oMiscCharge.ChargeCode = oRs.NZFieldValueString("MiscChargeCode");
                    oMiscCharge.ChargeCodeDescription = oRs.NZFieldValueString("MiscChargeCodeDescription");
                    oMiscCharge.Description = oRs.NZFieldValueString("Description");
                    oMiscCharge.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    oMiscCharge.BaseToDate = oRs.NZFieldValueDateTime("BaseToDate");
                    oMiscCharge.OverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate");
                    oMiscCharge.OverageToDate = oRs.NZFieldValueDateTime("OverageToDate");
                    oMiscCharge.ChargeCodeID = oRs.NZFieldValueInt("MiscChargeCodeID");
                    oMiscCharge.Description = oRs.NZFieldValueString("Description");
                    oMiscCharge.Quantity = oRs.NZFieldValueDouble("Quantity");
                    oMiscCharge.Rate = oRs.NZFieldValueDouble("Rate");
                    oMiscCharge.BillWithID = (MiscChargeBillWiths)oRs.NZFieldValueInt("BillWithID");
                    oMiscCharge.BillFrequencyID = (MiscChargeBillFrequencies)oRs.NZFieldValueInt("BillFrequencyID");
                    oMiscCharge.GLID = oRs.NZFieldValueInt("GLID");
                    oMiscCharge.DeptID = oRs.NZFieldValueInt("DeptID");
                    oMiscCharge.BranchID = oRs.NZFieldValueInt("BranchID");
                    oMiscCharge.DivisionID = oRs.NZFieldValueInt("DivisionID");
                    oMiscCharge.BalanceSheetGroupID = oRs.NZFieldValueInt("BalanceSheetGroupID");
                    oMiscCharge.TaxCodeID = oRs.NZFieldValueInt("TaxCodeID");
                    oMiscCharge.TaxExemptCodeID = oRs.NZFieldValueInt("TaxExemptCodeID");
                    oMiscCharge.Taxable = oRs.NZFieldValueBool("Taxable");
                    oMiscCharge.LocationID = oRs.NZFieldValueInt("LocationID");
                    oMiscCharge.Address = oRs.FieldValueString("Address");
                    oMiscCharge.City = oRs.FieldValueString("City");
                    oMiscCharge.State = oRs.FieldValueString("State");
                    oMiscCharge.Zip = oRs.FieldValueString("Zip");
                    oMiscCharge.County = oRs.FieldValueString("County");
                    oMiscCharge.Country = oRs.FieldValueString("Country");
                    oMiscCharge.TaxFlagID = oRs.NZFieldValueInt("TaxFlagID");
                    oMiscCharge.TaxFlag = oRs.NZFieldValueInt("TaxFlag");
                    oMiscCharge.Amount = oRs.FieldValueCurrency("Amount");
                    oMiscCharge.Method = oRs.FieldValueInt("Method");
                    // Same NULL tracking as for contract misc charges.
                    oMiscCharge.PercentMinimumAmountIsSet = !oRs.FieldValueIsNull("PercentMinimumAmount");
                    oMiscCharge.PercentMinimumAmount = oRs.NZFieldValueCurrency("PercentMinimumAmount");
                    oMiscCharge.PercentMaximumAmountIsSet = !oRs.FieldValueIsNull("PercentMaximumAmount");
                    oMiscCharge.PercentMaximumAmount = oRs.NZFieldValueCurrency("PercentMaximumAmount");




                    oEquipmentHandle.MiscCharges.Add(oMiscCharge);

                    oMiscCharge = null;
                    oEquipmentHandle = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion EquipmentMisc

                ///////////////////////////////////////////////////////////////
                ///                   Equipment Misc Cycles
                ///////////////////////////////////////////////////////////////
                #region EquipmentMiscCycles
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingEquipment oEquipmentHandle = oContractHandle.Equipments[oRs.FieldValueInt("EquipmentDetailID") - 1];
                    // The parent misc charge is found by EquipmentMiscChargeDetailID - 1 within
                    // one equipment's charges, three list lookups deep.
                    CoSCBillingContractMiscCharge oMiscChargeParent = oEquipmentHandle.MiscCharges[oRs.FieldValueInt("EquipmentMiscChargeDetailID") - 1];

                    CoSCBillingContractMiscChargeCycleCharge oMiscChargeCycleCharge = new CoSCBillingContractMiscChargeCycleCharge();


                    oMiscChargeCycleCharge.ID = oRs.FieldValueID("BillingEquipmentMiscChargeCycleChargeID");
                    oMiscChargeCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oMiscChargeCycleCharge.Quantity = oRs.FieldValueDouble("Quantity");
                    oMiscChargeCycleCharge.Rate = oRs.FieldValueDouble("Rate");
                    oMiscChargeCycleCharge.Amount = oRs.FieldValueCurrency("Amount");
                    oMiscChargeCycleCharge.NonAdjustedAmount = oRs.FieldValueCurrency("NonAdjustedAmount");
                    oMiscChargeCycleCharge.FromDate = oRs.FieldValueDateTime("FromDate");
                    // Cycle to-dates get the one-day shift.
                    oMiscChargeCycleCharge.ToDate = Basic.DateAddDays(oRs.FieldValueDateTime("ToDate"), 1);
                    oMiscChargeCycleCharge.BillWithID = (MiscChargeBillWiths)oRs.FieldValueInt("BillWithID");

                    oMiscChargeParent.CycleCharges.Add(oMiscChargeCycleCharge);


                    oMiscChargeCycleCharge = null;
                    oEquipmentHandle = null;
                    oContractHandle = null;
                    oRs.MoveNext();

                }
                #endregion EquipmentMiscCycles

                ///////////////////////////////////////////////////////////////
                ///                   MeterGroups
                ///////////////////////////////////////////////////////////////
                #region MeterGroups
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    // Meter groups are added in row order, and MeterGroupDetailID - 1 in the
                    // following sets relies on that order.
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingMeterGroup oMeterGroup = new CoSCBillingMeterGroup();

                    oMeterGroup.BillingMeterGroupID = oRs.FieldValueInt("BillingMeterGroupID");
                    oMeterGroup.ContractMeterGroupID = oRs.FieldValueInt("ContractMeterGroupID");
                    oMeterGroup.ContractMeterGroup = oRs.FieldValueString("ContractMeterGroup");
                    oMeterGroup.OvgChargeType = oRs.FieldValueString("OvgChargeType");
                    oMeterGroup.OverageDistID = oRs.NZFieldValueInt("OverageTypeID");
                    oMeterGroup.BaseDistID = oRs.NZFieldValueInt("BaseDistributionCodeID");
                    oMeterGroup.BillMeterGroupBaseAmount = oRs.FieldValueBool("BillMeterGroupBaseAmount");
                    oMeterGroup.BilledCoveredCopiesBalance = oRs.NZFieldValueDouble("BilledCoveredCopiesBalance");
                    // The working balance starts equal to the stored balance, so later billing
                    // steps can change the working copy while the original stays available.
                    oMeterGroup.TempBilledCoveredCopiesBalance = oMeterGroup.BilledCoveredCopiesBalance;
                    oMeterGroup.NextCoveredCopies = oRs.NZFieldValueDouble("NextCoveredCopies");
                    // The next covered-copies date is filled from the non-adjusted column, and the
                    // non-adjusted field copies it, so both start equal.
                    oMeterGroup.NextCoveredCopiesDate = oRs.NZFieldValueDateTime("NonAdjustedNextCoveredCopiesDate");
                    oMeterGroup.NonAdjustedNextCoveredCopiesDate = oMeterGroup.NextCoveredCopiesDate;
                    oMeterGroup.CoveredCopiesPer = (Consts.enmCoveredCopiesPer)oRs.FieldValueInt("CoveredCopiesPer");
                    oMeterGroup.BaseRatePerCopy = oRs.FieldValueDouble("BaseRatePerCopy");
                    oMeterGroup.NonAdjustedBaseRatePerCopy = oRs.FieldValueDouble("NonAdjustedBaseRatePerCopy");
                    oMeterGroup.RoundBaseAmountDigits = oRs.FieldValueInt("RoundBaseAmountDigits");
                    oMeterGroup.OverageMethodID = oRs.FieldValueInt("OverageMethodID");
                    // Always true after a load; no column controls it.
                    oMeterGroup.UseOverages = true;
                    
                    oMeterGroup.UsedCoveredCopies = oRs.NZFieldValueDouble("UsedCoveredCopies");
                    // For contracts billed with a separate overage bill-to, used covered copies
                    // come from the OvgBillTo column and replace the value just read.
                    if (oContractHandle.IsBaseBillingWithSeparateOvgBillToBilling)
                    {
                        oMeterGroup.UsedCoveredCopies = oRs.NZFieldValueDouble("OvgBillToUsedCoveredCopies");
                    }

                    oMeterGroup.CoveredCopies = oRs.NZFieldValueDouble("CoveredCopies");
                    oMeterGroup.NonAdjustedCoveredCopies = oRs.NZFieldValueDouble("NonAdjustedCoveredCopies");
                    oMeterGroup.EffectiveRate = oRs.NZFieldValueDouble("EffectiveRate");
                    oMeterGroup.NextOvgRateIncreaseValue = oRs.NZFieldValueDouble("NextOvgRateIncreaseValue");
                    oMeterGroup.NextOvgRoundNoDigits = oRs.NZFieldValueInt("NextOvgRoundNoDigits");
                    oMeterGroup.MeterCount = oRs.FieldValueInt("MeterCount");
                    // A NULL method is stored as -1. SaveForPhase2 checks NextOvgMethod for -1 and
                    // writes the next-rate column through addZNDouble with zero instead of the
                    // tier's NextOvgRate.
                    oMeterGroup.NextBaseMethod = Convert.IsDBNull(oRs.FieldValue("NextBaseMethod")) ? -1 : oRs.FieldValueInt("NextBaseMethod");
                    oMeterGroup.NextOvgMethod = Convert.IsDBNull(oRs.FieldValue("NextOvgMethod")) ? -1 : oRs.FieldValueInt("NextOvgMethod");
                    // Base amount and billed covered copies start at zero. SaveForPhase2 later
                    // requires them to equal the sums of the group's cycle charges and meters, so
                    // whatever computes billing must fill them consistently.
                    oMeterGroup.BaseAmount = 0;
                    oMeterGroup.BilledCoveredCopies = 0;


                    oMeterGroup.OverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate");
                    oMeterGroup.OverageToDate = oRs.NZFieldValueDateTime("OverageToDate");
                    oMeterGroup.OverageBillingCycleID = oRs.NZFieldValueInt("OverageBillingCycleID");
                    oMeterGroup.ApplyToMinimumBilling = oRs.NZFieldValueBool("ApplyToMinimumBilling");

                    // A group with its own overage billing cycle takes its cycle length from that
                    // cycle and reads its own last and next billing dates. Otherwise it inherits
                    // the contract's months and days, and the billing dates are left unset.
                    if (oMeterGroup.OverageBillingCycleID != Basic.IDNull)
                    {
                        oMeterGroup.OverageCycleMonths = oMeterGroup.OverageBillingCycle.NumberOfMonths();
                        oMeterGroup.OverageCycleDays = oMeterGroup.OverageBillingCycle.Days;
                        oMeterGroup.NonAdjustedOverageLastBillingDate = oRs.NZFieldValueDateTime("NonAdjustedOverageLastBillingDate");
                        oMeterGroup.NonAdjustedOverageNextBillingDate = oRs.NZFieldValueDateTime("NonAdjustedOverageNextBillingDate");
                    }
                    else
                    {
                        oMeterGroup.OverageCycleMonths = oContractHandle.OverageCycleMonths;
                        oMeterGroup.OverageCycleDays = oContractHandle.OverageCycleDays;
                    }


                    oMeterGroup.CoveredCopiesBaseMultiplier = oRs.NZFieldValueDouble("CoveredCopiesBaseMultiplier");
                    // Stores the reciprocal rounded to two places: a multiplier of 3 gives 0.33
                    // and 0.5 gives 2. A zero multiplier leaves the reverse value untouched
                    // instead of dividing by zero.
                    if (oMeterGroup.CoveredCopiesBaseMultiplier != 0)
                    {
                        oMeterGroup.CoveredCopiesBaseMultiplierReverse = Math.Round((1 / oMeterGroup.CoveredCopiesBaseMultiplier), 2);
                    }




                    // The group joins its contract in row order, which is the position scheme used
                    // by the next five result sets.
                    oContractHandle.MeterGroups.Add(oMeterGroup);


                    oMeterGroup = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   MeterGroups Base Cycle Charges
                ///////////////////////////////////////////////////////////////
                #region MeterGroupsBaseCycleCharges
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    // Meter groups are found by MeterGroupDetailID - 1 within their contract.
                    CoSCBillingMeterGroup oMeterGroupParent = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];

                    CoSCBillingMeterGroupBaseCycleCharge oBaseCycleCharge = new CoSCBillingMeterGroupBaseCycleCharge();

                    oBaseCycleCharge.BillingMeterGroupBaseCycleChargeID = oRs.FieldValueInt("BillingMeterGroupBaseCycleChargeID");
                    oBaseCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oBaseCycleCharge.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    oBaseCycleCharge.BaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BaseToDate"), 1);
                    oBaseCycleCharge.NonAdjustedBaseFromDate = oRs.NZFieldValueDateTime("NonAdjustedBaseFromDate");
                    // Both the adjusted and non-adjusted to-dates get the one-day shift.
                    oBaseCycleCharge.NonAdjustedBaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("NonAdjustedBaseToDate"), 1);
                    // The group cycle's base amount starts at zero, while the rate per copy,
                    // adjusted and unadjusted, is read from the row.
                    oBaseCycleCharge.BaseAmount = 0;
                    oBaseCycleCharge.BaseRatePerCopy = oRs.FieldValueDouble("BaseRatePerCopy");
                    oBaseCycleCharge.NonAdjustedBaseRatePerCopy = oRs.FieldValueDouble("NonAdjustedBaseRatePerCopy");

                    oMeterGroupParent.BaseCycleCharges.Add(oBaseCycleCharge);

                    oBaseCycleCharge = null;
                    oMeterGroupParent = null;
                    oContractHandle = null;
                    oRs.MoveNext();

                }
                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   MeterGroups Overage Cycle Charges
                ///////////////////////////////////////////////////////////////
                #region MeterGroupsOverageCycleCharges
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingMeterGroup oMeterGroupParent = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];
                    CoSCBillingMeterGroupOverageCycleCharge oOverageCycleCharge = new CoSCBillingMeterGroupOverageCycleCharge();
                    oOverageCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oOverageCycleCharge.OverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate");
                    // Overage cycle to-dates get the same one-day shift as base cycles.
                    oOverageCycleCharge.OverageToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("OverageToDate"), 1);
                    oOverageCycleCharge.CoveredCopies = oRs.NZFieldValueDouble("CoveredCopies");
                    oOverageCycleCharge.NonAdjustedCoveredCopies = oRs.NZFieldValueDouble("NonAdjustedCoveredCopies");

                    oMeterGroupParent.OverageCycleCharges.Add(oOverageCycleCharge);

                    oOverageCycleCharge = null;
                    oMeterGroupParent = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   MeterGroups All Overage Cycle Charges
                ///////////////////////////////////////////////////////////////
                #region MeterGroupAllOverageCycleCharges
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingMeterGroup oMeterGroupParent = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];
                    CoSCBillingMeterGroupOverageCycleCharge oOverageCycleCharge = new CoSCBillingMeterGroupOverageCycleCharge();
                    // All-overage rows use the plain reader with AddDays(1) rather than the NZ
                    // reader with DateAddDays, and copy the same range into both the adjusted and
                    // non-adjusted fields.
                    oOverageCycleCharge.OverageFromDate = oRs.FieldValueDateTime("OverageFromDate");
                    oOverageCycleCharge.OverageToDate = oRs.FieldValueDateTime("OverageToDate").AddDays(1);
                    oOverageCycleCharge.NonAdjustedOverageFromDate = oRs.FieldValueDateTime("OverageFromDate");
                    oOverageCycleCharge.NonAdjustedOverageToDate = oRs.FieldValueDateTime("OverageToDate").AddDays(1);
                    oOverageCycleCharge.CoveredCopies = oRs.NZFieldValueDouble("CoveredCopies");
                    oOverageCycleCharge.NonAdjustedCoveredCopies = oRs.NZFieldValueDouble("NonAdjustedCoveredCopies");

                    oMeterGroupParent.AllOverageCycleCharges.Add(oOverageCycleCharge);


                    oOverageCycleCharge = null;
                    oMeterGroupParent = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion MeterGroupAllOverageCycleCharges loadings from GET

                ///////////////////////////////////////////////////////////////
                ///                   OvgCharges
                ///////////////////////////////////////////////////////////////
                #region OvgCharges
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingMeterGroup oMeterGroupParent = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];
                    CoSCBillingOvgCharge oOvgCharge = new CoSCBillingOvgCharge();

                    oOvgCharge.OverageRate = oRs.NZFieldValueDouble("Rate");
                    oOvgCharge.CreditRate = oRs.NZFieldValueDouble("CreditRate");
                    oOvgCharge.RangeEnding = oRs.NZFieldValueDouble("RangeEnding");
                    // Tier ranges are chained: each tier starts where the previous one ended. Rows
                    // ending at 1000 and 5000 give tiers 0 to 1000 and 1000 to 5000, so the
                    // procedure must return a group's tiers in ascending order.
                    if (oMeterGroupParent.OvgCharges.Count != 0)
                    {
                        oOvgCharge.RangeStarting = oMeterGroupParent.OvgCharges[oMeterGroupParent.OvgCharges.Count - 1].RangeEnding;
                    }
                    else
                    {
                        oOvgCharge.RangeStarting = 0;
                    }

                    // Tier position matters later, since SaveForPhase2 numbers the reinserted
                    // tiers by it.
                    oMeterGroupParent.OvgCharges.Add(oOvgCharge);

                    oOvgCharge = null;
                    oMeterGroupParent = null;
                    oContractHandle = null;
                    oRs.MoveNext();

                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   ME
                ///////////////////////////////////////////////////////////////
                #region ME
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingMeterGroup oMeterGroupHandle = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];
                    // Each meter row names its contract, meter group and equipment by position, so
                    // all three earlier sets must already hold matching entries.
                    CoSCBillingEquipment oEquipment = oContractHandle.Equipments[oRs.FieldValueInt("EquipmentDetailID") - 1];

                    CoSCBillingMeter oMeter = new CoSCBillingMeter();
                    // The back-link to the equipment is what the distribution methods use to find
                    // each meter's tax code, location, branch and division.
                    oMeter.BillingEquipment = oEquipment;

                    //Bill this meter group if we are going to bill an overage cycle
                    if (oEquipment.OverageFromDate != Basic.DateNull
                        && oEquipment.OverageToDate != Basic.DateNull
                        && oMeterGroupHandle.OverageFromDate != Basic.DateNull
                        && oMeterGroupHandle.OverageToDate != Basic.DateNull)
                    {
                        // Only ever set to true here, so one meter whose equipment and group both
                        // have a filled overage range marks the whole group for billing.
                        oMeterGroupHandle.BillThisMeterGroup = true;
                    }

                    oMeter.MeterID = oRs.FieldValueInt("MeterID");
                    oMeter.BillingMeterID = oRs.FieldValueInt("BillingMeterID");
                    oMeter.MeterDetailID = oRs.FieldValueInt("MeterDetailID");
                    oMeter.BillingMeterGroupID = oRs.FieldValueInt("BillingMeterGroupID");
                    oMeter.MeterType = oRs.FieldValueString("MeterType");
                    oMeter.MeterDescription = oRs.FieldValueString("MeterDescription");
                    oMeter.EquipmentID = oRs.FieldValueInt("EquipmentID");
                    oMeter.SCContractDetailID = oRs.FieldValueInt("SCContractDetailID");
                    oMeter.ExpectedMonthlyVolume = oRs.NZFieldValueDouble("ExpectedMonthlyVolume");
                    oMeter.DistBaseAmount = 0;
                    oMeter.BeginMeterActual = oRs.NZFieldValueDouble("BeginMeterActual");
                    oMeter.BeginMeterDate = oRs.NZFieldValueDateTime("BeginMeterDate");
                    oMeter.EndMeterActual = oRs.NZFieldValueDouble("EndMeterActual");
                    oMeter.EndMeterDate = oRs.NZFieldValueDateTime("EndMeterDate");
                    oMeter.DifferenceCopies = oRs.NZFieldValueDouble("DifferenceCopies");
                    oMeter.CreditCopies = oRs.NZFieldValueDouble("CreditCopies");
                    oMeter.CountedCopies = oRs.NZFieldValueDouble("CountedCopies");
                    oMeter.DistBilledCoveredCopies = 0;
                    oMeter.BilledCoveredCopiesBalance = oRs.NZFieldValueDouble("BilledCoveredCopiesBalance");
                    // The working balance starts as a copy of the stored balance, as for meter
                    // groups.
                    oMeter.TempBilledCoveredCopiesBalance = oMeter.BilledCoveredCopiesBalance;

                    // For contracts billed with a separate overage bill-to, counted copies come
                    // from the OvgBillTo column and replace the value read above.
                    if (oContractHandle.IsBaseBillingWithSeparateOvgBillToBilling)
                    {
                        oMeter.CountedCopies = oRs.NZFieldValueDouble("OvgBillToCountedCopies");
                    }

                    oMeter.ProrateStartAutoCalculate = oRs.FieldValueBool("ProrateStartAutoCalculate");
                    oMeter.StartCoveredCopies = oRs.NZFieldValueDouble("StartCoveredCopies");
                    oMeter.ProrateStartCoveredCopies = oRs.NZFieldValueDouble("ProrateStartCoveredCopies");
                    oMeter.ProrateEndAutoCalculate = oRs.FieldValueBool("ProrateEndAutoCalculate");
                    oMeter.EndCoveredCopies = oRs.NZFieldValueDouble("EndCoveredCopies");
                    oMeter.ProrateEndCoveredCopies = oRs.NZFieldValueDouble("ProrateEndCoveredCopies");
                    oMeter.TrueUpBaseCycleChargeDetailID = oRs.NZFieldValueInt("TrueUpBaseCycleChargeDetailID");
                    oMeter.FirstBilledMeterReadingActual = oRs.NZFieldValueDouble("FirstBilledMeterReadingActual");
                    oMeter.FirstBilledMeterReadingDate = oRs.NZFieldValueDateTime("FirstBilledMeterReadingDate");
                    oMeter.LastBilledMeterReadingActual = oRs.NZFieldValueDouble("LastBilledMeterReadingActual");
                    oMeter.LastBilledMeterReadingDate = oRs.NZFieldValueDateTime("LastBilledMeterReadingDate");


                    // The billed range starts as the first and last billed readings and is widened
                    // by this period's begin and end readings below.
                    DateTime dBilledMinMeterReadingDate = oMeter.FirstBilledMeterReadingDate;
                    DateTime dBilledMaxMeterReadingDate = oMeter.LastBilledMeterReadingDate;
                    double dBilledMinMeterReadingActual = oMeter.FirstBilledMeterReadingActual;
                    double dBilledMaxMeterReadingActual = oMeter.LastBilledMeterReadingActual;

                    // The begin reading becomes the minimum when it is earlier and not null, or
                    // when no first billed reading exists yet.
                    if (((oMeter.BeginMeterDate < dBilledMinMeterReadingDate) && oMeter.BeginMeterDate != Basic.DateNull) || dBilledMinMeterReadingDate == Basic.DateNull)
                    {
                        dBilledMinMeterReadingDate = oMeter.BeginMeterDate;
                        dBilledMinMeterReadingActual = oMeter.BeginMeterActual;
                    }

                    // The end reading becomes the maximum when it is later or no last billed
                    // reading exists, but only if its count is not below the minimum count. A
                    // lower end count therefore never produces a falling volume.
                    if ((oMeter.EndMeterDate > dBilledMaxMeterReadingDate) || dBilledMaxMeterReadingDate == Basic.DateNull)
                    {
                        if (oMeter.EndMeterActual >= dBilledMinMeterReadingActual)
                        {
                            dBilledMaxMeterReadingDate = oMeter.EndMeterDate;
                            dBilledMaxMeterReadingActual = oMeter.EndMeterActual;
                        }
                    }

                    // The span is taken in whole days, and the volume below is computed only when
                    // it is positive, which avoids a zero divisor.
                    double dBilledMeterReadingsDateDifference = dBilledMaxMeterReadingDate.Subtract(dBilledMinMeterReadingDate).Days;

                    if (dBilledMeterReadingsDateDifference > 0)
                    {
                        // Dividing days by 30.25 gives the span in months. Readings of 1000 and
                        // 4025 taken 121 days apart span 4 months, so 3025 copies give 756.25 per
                        // month.
                        oMeter.NewActualMonthlyVolume = (dBilledMaxMeterReadingActual - dBilledMinMeterReadingActual) / (dBilledMeterReadingsDateDifference / 30.25);
                        // The flag tells SaveForPhase2 to write NewActualMonthlyVolume. Without it
                        // the save writes zero through addZNDouble.
                        oMeter.UpdateNewActualMonthlyVolume = true;
                        //I don't want to save over Expected Monthly Volume in Billing.
                        oMeter.ExpectedMonthlyVolume = oMeter.NewActualMonthlyVolume;
                    }

                    // Clamped at zero. A negative volume arises when the maximum reading counts
                    // fewer copies than the minimum.
                    if (oMeter.ExpectedMonthlyVolume < 0)
                    {
                        oMeter.ExpectedMonthlyVolume = 0;
                    }

                    // Every meter adds its copies into its contract, its equipment and its group,
                    // and its counted copies into the group. These totals exist only after this
                    // loop finishes.
                    oContractHandle.Copies = oContractHandle.Copies + oMeter.DifferenceCopies;
                    oEquipment.Copies = oEquipment.Copies + oMeter.DifferenceCopies;
                    oEquipment.MeterCount = oEquipment.MeterCount + 1;
                    oMeterGroupHandle.GroupCopies = oMeterGroupHandle.GroupCopies + oMeter.DifferenceCopies;
                    oMeterGroupHandle.CountedCopies = oMeterGroupHandle.CountedCopies + oMeter.CountedCopies;

                    oMeterGroupHandle.Meters.Add(oMeter);




                    oMeter = null;
                    oMeterGroupHandle = null;
                    oEquipment = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   METERGROUP BASE CYCLE CHARGES
                ///////////////////////////////////////////////////////////////
                #region BillingMeterBaseCycleCharges

                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    CoSCBillingMeterGroup oMeterGroupParent = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];
                    // Meters are found by MeterDetailID - 1 within their group, so meters must be
                    // numbered in the order the meter set added them.
                    CoSCBillingMeter oMeterParent = oMeterGroupParent.Meters[oRs.FieldValueInt("MeterDetailID") - 1];
                    CoSCBillingMeterBaseCycleCharge oMeterBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();

                    oMeterBaseCycleCharge.BillingMeterBaseCycleChargeID = oRs.FieldValueInt("BillingMeterBaseCycleChargeID");
                    oMeterBaseCycleCharge.CycleChargeDetailID = oRs.FieldValueInt("CycleChargeDetailID");
                    oMeterBaseCycleCharge.BillingMeterID = oRs.FieldValueInt("BillingMeterID");
                    oMeterBaseCycleCharge.MeterDetailID = oRs.FieldValueInt("MeterDetailID");
                    oMeterBaseCycleCharge.BaseFromDate = oRs.NZFieldValueDateTime("BaseFromDate");
                    oMeterBaseCycleCharge.BaseToDate = Basic.DateAddDays(oRs.NZFieldValueDateTime("BaseToDate"), 1);
                    oMeterBaseCycleCharge.Accrual = oRs.FieldValueBool("Accrual");

                    // Distribution values start at zero. SaveForPhase2 checks that their sums
                    // match the meter's distributed totals.
                    oMeterBaseCycleCharge.DistPercent = 0;
                    oMeterBaseCycleCharge.DistBilledCoveredCopies = 0;
                    oMeterBaseCycleCharge.DistBaseAmount = 0;

                    // Count is taken before the Add below, so the index recorded is the position
                    // of the cycle charge that matches the meter's true-up detail.
                    if (oMeterBaseCycleCharge.CycleChargeDetailID == oMeterParent.TrueUpBaseCycleChargeDetailID)
                    {
                        oMeterParent.TrueUpBaseCycleChargeDetailIndex = oMeterParent.BaseCycleCharges.Count;
                    }

                    oMeterParent.BaseCycleCharges.Add(oMeterBaseCycleCharge);


                    oMeterBaseCycleCharge = null;
                    oMeterParent = null;
                    oMeterGroupParent = null;
                    oContractHandle = null;
                    oRs.MoveNext();
                }
                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   Historical Base Cycle Charges
                ///////////////////////////////////////////////////////////////
                #region BillingMeterHistoricalBaseCycleCharges

                oRs.NextResults();

                // Historical charges are optional. Without rows, nothing in this region runs.
                if (oRs.HasMoreRecords())
                {
                    CoSCBillingMeter oMeterParent = null;

                    while (oRs.HasMoreRecords())
                    {
                        CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                        CoSCBillingMeterGroup oMeterGroupParent = oContractHandle.MeterGroups[oRs.FieldValueInt("MeterGroupDetailID") - 1];
                        oMeterParent = oMeterGroupParent.Meters[oRs.FieldValueInt("MeterDetailID") - 1];

                        CoSCBillingMeterBaseCycleCharge oMeterBaseCycleCharge = null;
                        oMeterBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();

                        // Historical dates are stored as read, without the one-day shift used for
                        // current cycle charges.
                        oMeterBaseCycleCharge.BaseFromDate = oRs.FieldValueDateTime("BaseFromDate");
                        oMeterBaseCycleCharge.BaseToDate = oRs.FieldValueDateTime("BaseToDate");
                        // Only billed covered copies and base amount are kept from past cycles, as
                        // history beside the current cycle charges.
                        oMeterBaseCycleCharge.DistBilledCoveredCopies = oRs.FieldValueDouble("DistBilledCoveredCopies");
                        oMeterBaseCycleCharge.DistBaseAmount = oRs.FieldValueCurrency("DistBaseAmount");

                        oMeterParent.HistoricalBaseCycleCharges.Add(oMeterBaseCycleCharge);

                        oMeterBaseCycleCharge = null;
                        oMeterGroupParent = null;
                        oContractHandle = null;
                        oRs.MoveNext();
                    }
                }
                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   ContractOverageMinimums
                ///////////////////////////////////////////////////////////////
                #region ContractOverageMinimums
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    
                    var oMinimum = new CoSCQBillingContractOverageMinimums();
                    // The minimum object fills itself from the current row.
                    oMinimum.Load(oRs);

                    // A contract holds a single minimum. A second row for the same contract
                    // replaces the first.
                    oContractHandle.ContractOverageMinimums = oMinimum;

                    oRs.MoveNext();
                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   Contracts Minimum Distributions
                ///////////////////////////////////////////////////////////////
                #region ContractsMinimumDistributions

                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    // Distribution rows assume the contract's minimum row came in the previous
                    // set. Without one, oMinimum is null here.
                    var oMinimum = oContractHandle.ContractOverageMinimums;
                    var oMinimumDistribution = new CoSCQBillingContractOverageMinimumDistributions();
                    oMinimumDistribution.Load(oRs);
                    oMinimum.OverageMinimumDistributions.Add(oMinimumDistribution);

                    oRs.MoveNext();
                }

                #endregion

                ///////////////////////////////////////////////////////////////
                ///                   Contracts Overage Minimum Details
                ///////////////////////////////////////////////////////////////
                #region ContractsOverageMinimumDetails

                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    var oMinimum = oContractHandle.ContractOverageMinimums;
                    var oMinimumBillingMeterGroup = new CoSCQBillingContractOverageMinimumDetails();
                    oMinimumBillingMeterGroup.Load(oRs);
                    // Billing details collect in row order under the contract's single minimum
                    // object.
                    oMinimum.OverageMinimumBillingDetails.Add(oMinimumBillingMeterGroup);

                    oRs.MoveNext();
                }

                #endregion 

                ///////////////////////////////////////////////////////////////
                ///                   Overage Minimum Meter Groups
                ///////////////////////////////////////////////////////////////
                #region OverageMinimumMeterGroups
                oRs.NextResults();

                while (oRs.HasMoreRecords())
                {
                    CoSCBillingContract oContractHandle = Contracts[oRs.FieldValueInt("ContractDetailID") - 1];
                    var oMinimum = oContractHandle.ContractOverageMinimums;
                    var mg = new CoSCQBillingContractOverageMinimumMeterGroups();
                    mg.Load(oRs);

                     
                    // A minimum meter group is attached to every billing detail with the same
                    // DetailID, and to none if nothing matches, in which case the row is dropped.
                    foreach(var bd in oMinimum.OverageMinimumBillingDetails)
                    {
                        if(bd.DetailID==mg.DetailID)
                        {
                            bd.OverageMinimumBillingMeterGroups.Add(mg);
                        }
                    }


                    oRs.MoveNext();
                }
                #endregion
            }
        }

        /// <summary>
        ///  Save the changes for the current Billing entity back to the database.
        /// </summary>
        public void SaveForPhase2(string sQStatus, bool bFinal)
        {
            // Passed by ref to BeginTrans and CommitTrans. The finally block rolls back whenever
            // the flag is still true on exit, so any exception thrown before the commit leads to a
            // rollback.
            bool bAlreadyInTrans = false;

            try
            {
                SQLStatement oStatement = null;

                Connection.BeginTrans("CoSCQBilling.Save", ref bAlreadyInTrans);

                /////////////////////////////////////////////
                ///               BILLING TABLE
                ///////////////////////////////////////////// 

                oStatement = new SQLStatement();
                // Each Reset names the table the next statement targets. The columns added after
                // it become the SET list of an update or the values of an insert.
                oStatement.Reset("SCQBillings");

                // Temporary tax data is stored only for a final save whose tax engine delays
                // calculation and has tax details. TaxCodesDistinctList[0] assumes the list holds
                // at least one code.
                if (bFinal && TaxEngine.EngineCalcDelayed(this) && TaxDetails != null && TaxDetails.Count > 0)
                {
                    //there should only be one tax code here, since no multiple means final
                    oStatement.addInt("TaxTempTaxCodeID", TaxCodesDistinctList[0]);
                    oStatement.addString("TaxTempTransRefNumber", TaxDetails.TempTransReferenceNumber);
                    oStatement.addString("TaxCompanyCode", TaxEngine.TaxCompanyCode(this));
                    oStatement.addCurrency("TaxTotalAmount", TaxDetails.TempTotalAmount);
                    oStatement.addCurrency("TaxTotalTax", TaxDetails.TotalTax);
                }
                else
                {
                    // Otherwise the five tax columns go through the ZN variants with zero or empty
                    // values, so an earlier run's temporary tax data does not survive on the row.
                    oStatement.addZNInt("TaxTempTaxCodeID", 0);
                    oStatement.addZNString("TaxTempTransRefNumber", "");
                    oStatement.addZNString("TaxCompanyCode", "");
                    oStatement.addZNCurrency("TaxTotalAmount", 0);
                    oStatement.addZNCurrency("TaxTotalTax", 0);
                }

                oStatement.addCurrency("Total", Total);
                oStatement.addCurrency("Tax", Tax);
                oStatement.addBool("Taxable", Taxable);

                oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                // GETDATE() is added as a prepared string, so the database server supplies the
                // time rather than the client clock.
                oStatement.addPreparedString("LastUpdate", "GETDATE()");

                oStatement.Where.Append("BillingID = [@BillingID] ");
                oStatement.Where.addInt("@BillingID", BillingID);

                // Updates the billing header with the totals, tax and taxable flag.
                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);


                /////////////////////////////////////////////
                ///               CONTRACTS TABLE
                ///////////////////////////////////////////// 

                for (int cc = 0; cc < Contracts.Count; cc++)
                {
                    CoSCBillingContract oContract = Contracts[cc];

                    oStatement = new SQLStatement();
                    oStatement.Reset("SCQBillingContracts");

                    // Every contract row gets the status passed in by the caller.
                    oStatement.addString("Status", sQStatus);
                    oStatement.addDouble("Copies", oContract.Copies);
                    oStatement.addDouble("AccumulatedCopies", oContract.AccumulatedCopies);
                    oStatement.addCurrency("BaseAmount", oContract.BaseAmount);
                    oStatement.addCurrency("MGBaseAmount", oContract.MGBaseAmount);

                    // Contracts without meter groups store a zero overage through addZNCurrency
                    // instead of their OverageAmount.
                    if (oContract.MeterGroups.Count > 0)
                    {
                        oStatement.addCurrency("OverageAmount", oContract.OverageAmount);
                    }
                    else
                    {
                        oStatement.addZNCurrency("OverageAmount", 0);
                    }

                    oStatement.addCurrency("MiscChargeAmount", oContract.MiscChargeAmount);
                    oStatement.addString("MiscChargeDescription", oContract.MiscChargeDescription);
                    oStatement.addCurrency("ContractAdjBaseAmount", oContract.ContractAdjBaseAmount);
                    oStatement.addCurrency("ContractAdjOverageAmount", oContract.ContractAdjOverageAmount);
                    oStatement.addInt("ContractAdjBaseTaxFlagID", oContract.ContractAdjBaseTaxFlagID);
                    oStatement.addInt("ContractAdjBaseTaxFlag", oContract.ContractAdjBaseTaxFlag);
                    oStatement.addInt("ContractAdjOverageTaxFlagID", oContract.ContractAdjOverageTaxFlagID);
                    oStatement.addInt("ContractAdjOverageTaxFlag", oContract.ContractAdjOverageTaxFlag);
                    oStatement.addString("ContractAdjDescription", oContract.ContractAdjDescription);
                    oStatement.addZNInt("ContractAdjBaseGLID", oContract.ContractAdjBaseGLID);
                    oStatement.addZNInt("ContractAdjBaseDeptID", oContract.ContractAdjBaseDeptID);
                    oStatement.addZNInt("ContractAdjOverageGLID", oContract.ContractAdjOverageGLID);
                    oStatement.addZNInt("ContractAdjOverageDeptID", oContract.ContractAdjOverageDeptID);
                    oStatement.addCurrency("LeaseAmount", oContract.LeaseAmount);
                    oStatement.addCurrency("DiscAmount", oContract.DiscAmount);
                    // Amount is recomputed from the parts: base 100, MG base 0, overage 20, misc
                    // 5, no adjustments, no lease, discount 10 gives 115. Every part is also
                    // written to its own column above.
                    oStatement.addCurrency("Amount", oContract.BaseAmount + oContract.MGBaseAmount + oContract.OverageAmount + oContract.MiscChargeAmount + oContract.ContractAdjBaseAmount + oContract.ContractAdjOverageAmount + oContract.LeaseAmount - oContract.DiscAmount);
                    
                    oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                    oStatement.addPreparedString("LastUpdate", "GETDATE()");

                    // A contract row is identified by the billing and its detail number, not by
                    // ContractID.
                    oStatement.Where.Append("BillingID = [@BillingID] AND ContractDetailID = [@ContractDetailID] ");
                    oStatement.Where.addInt("@BillingID", BillingID);
                    oStatement.Where.addInt("@ContractDetailID", oContract.ContractDetailID);

                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);


                    /////////////////////////////////////////////
                    ///            BILLING MISC CHARGE TABLE
                    ///////////////////////////////////////////// 

                    for (int m = 0; m < oContract.MiscCharges.Count; m++)
                    {
                        CoSCBillingContractMiscCharge oMiscCharge = oContract.MiscCharges[m];

                        // Only misc charges with Method 1 have their amount and cycles written
                        // back. Charges with any other method are left untouched in the database.
                        if (oMiscCharge.Method == 1)
                        {
                            oStatement = new SQLStatement();
                            oStatement.Reset("SCQBillingContractMiscCharges");

                            oStatement.addCurrency("Amount", oMiscCharge.Amount);
                            oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                            oStatement.addPreparedString("LastUpdate", "GETDATE()");

                            oStatement.Where.Append("BillingContractMiscChargeID = [@BillingContractMiscChargeID] ");
                            oStatement.Where.addInt("@BillingContractMiscChargeID", oMiscCharge.ID);

                            Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);


                            /////////////////////////////////////////////
                            ///            BILLING MISC CHARGE CYCLE TABLE
                            ///////////////////////////////////////////// 

                            for (int n = 0; n < oMiscCharge.CycleCharges.Count; n++)
                            {
                                CoSCBillingContractMiscChargeCycleCharge oMiscChargeCycleCharge = oMiscCharge.CycleCharges[n];

                                oStatement = new SQLStatement();
                                oStatement.Reset("SCQBillingContractMiscChargeCycleCharges");

                                oStatement.addCurrency("Amount", oMiscChargeCycleCharge.Amount);
                                oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                                oStatement.addPreparedString("LastUpdate", "GETDATE()");

                                oStatement.Where.Append("BillingContractMiscChargeCycleChargeID = [@BillingContractMiscChargeCycleChargeID] ");
                                oStatement.Where.addInt("@BillingContractMiscChargeCycleChargeID", oMiscChargeCycleCharge.ID);

                                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);

                                oMiscChargeCycleCharge = null;

                            }
                        }
                        oMiscCharge = null;

                    } // end misc

                    /////////////////////////////////////////////
                    ///            EQUIP TABLE
                    ///////////////////////////////////////////// 

                    for (int eq = 0; eq < oContract.Equipments.Count; eq++)
                    {
                        CoSCBillingEquipment oEquip = oContract.Equipments[eq];

                        oStatement = new SQLStatement();
                        oStatement.Reset("SCQBillingEquipments");

                        // Equipment rows get the copies and meter count built on load, plus the
                        // distributed MG base, adjustment and tax amounts.
                        oStatement.addDouble("Copies", oEquip.Copies);
                        oStatement.addInt("MeterCount", oEquip.MeterCount);
                        oStatement.addCurrency("DistMGBaseAmount", oEquip.DistMGBaseAmount);
                        oStatement.addCurrency("DistContractAdjBaseAmount", oEquip.DistContractAdjBaseAmount);
                        oStatement.addCurrency("DistTaxAmount", oEquip.DistTaxAmount);
                        oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                        oStatement.addPreparedString("LastUpdate", "GETDATE()");

                        oStatement.Where.Append("BillingEquipmentID = [@BillingEquipmentID] ");
                        oStatement.Where.addInt("@BillingEquipmentID", oEquip.BillingEquipmentID);

                        Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);


                        /////////////////////////////////////////////
                        ///            EQUIPMENT MISC CHARGE TABLE
                        ///////////////////////////////////////////// 

                        for (int em = 0; em < oEquip.MiscCharges.Count; em++)
                        {
                            CoSCBillingContractMiscCharge oMiscCharge = oEquip.MiscCharges[em];

                            // The same Method 1 rule applies to equipment misc charges and their
                            // cycles.
                            if (oMiscCharge.Method == 1)
                            {
                                oStatement = new SQLStatement();
                                oStatement.Reset("SCQBillingEquipmentMiscCharges");

                                oStatement.addCurrency("Amount", oMiscCharge.Amount);
                                oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                                oStatement.addPreparedString("LastUpdate", "GETDATE()");

                                oStatement.Where.Append("BillingEquipmentMiscChargeID = [@BillingEquipmentMiscChargeID] ");
                                oStatement.Where.addInt("@BillingEquipmentMiscChargeID", oMiscCharge.ID);

                                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);


                                /////////////////////////////////////////////
                                ///            EQUIPMENT MISC CHARGE CYCLE TABLE
                                ///////////////////////////////////////////// 

                                for (int emc = 0; emc < oMiscCharge.CycleCharges.Count; emc++)
                                {
                                    CoSCBillingContractMiscChargeCycleCharge oMiscChargeCycleCharge = oMiscCharge.CycleCharges[emc];

                                    oStatement = new SQLStatement();
                                    oStatement.Reset("SCQBillingEquipmentMiscChargeCycleCharges");

                                    oStatement.addCurrency("Amount", oMiscChargeCycleCharge.Amount);
                                    oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                                    oStatement.addPreparedString("LastUpdate", "GETDATE()");

                                    oStatement.Where.Append("BillingEquipmentMiscChargeCycleChargeID = [@BillingEquipmentMiscChargeCycleChargeID] ");
                                    oStatement.Where.addInt("@BillingEquipmentMiscChargeCycleChargeID", oMiscChargeCycleCharge.ID);

                                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);

                                    oMiscChargeCycleCharge = null;

                                }
                            }

                            oMiscCharge = null;

                        }// end equipment misc

                        oEquip = null;

                    } //end equip

                    /////////////////////////////////////////////
                    ///            MeterGroups TABLE
                    ///////////////////////////////////////////// 

                    for (int mg = 0; mg < oContract.MeterGroups.Count; mg++)
                    {
                        CoSCBillingMeterGroup oMeterGroup = oContract.MeterGroups[mg];

                        oStatement = new SQLStatement();
                        oStatement.Reset("SCQBillingMeterGroups");


                        // Contracts not billing overage cycles store zero for the four copy
                        // columns, whatever the group collected on load.
                        if (oContract.BillOverageCycles)
                        {
                            oStatement.addDouble("GroupCopies", oMeterGroup.GroupCopies);
                            oStatement.addDouble("BillableCopies", oMeterGroup.BillableCopies);
                            oStatement.addDouble("CountedCopies", oMeterGroup.CountedCopies);
                            oStatement.addDouble("UsedCoveredCopies", oMeterGroup.UsedCoveredCopies);
                        }
                        else
                        {
                            oStatement.addDouble("GroupCopies", 0);
                            oStatement.addDouble("BillableCopies", 0);
                            oStatement.addDouble("CountedCopies", 0);
                            oStatement.addDouble("UsedCoveredCopies", 0);
                        }
                        oStatement.addDouble("BilledCoveredCopies", oMeterGroup.BilledCoveredCopies);
                        oStatement.addCurrency("OverageAmount", oMeterGroup.OverageAmount);
                        oStatement.addCurrency("BaseAmount", oMeterGroup.BaseAmount);
                        oStatement.addInt("MeterCount", oMeterGroup.MeterCount);
                        oStatement.addDouble("EffectiveRate", oMeterGroup.EffectiveRate);
                        // Stored as overage plus base. A group with overage 12.50 and base 40
                        // stores 52.50.
                        oStatement.addCurrency("TotalChargeAmount", (oMeterGroup.OverageAmount + oMeterGroup.BaseAmount));
                        oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                        oStatement.addPreparedString("LastUpdate", "GETDATE()");

                        oStatement.Where.Append("BillingMeterGroupID = [@BillingMeterGroupID] ");
                        oStatement.Where.addInt("@BillingMeterGroupID", oMeterGroup.BillingMeterGroupID);

                        Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);

                        /////////////////////////////////////////////
                        ///            MeterGroups cycles
                        ///////////////////////////////////////////// 

                        double dBilledCoveredCopies = 0;
                        // Four running sums check each group. The first pair adds up the group's
                        // base cycle charges and the second pair its meters' distributed values;
                        // all four are compared with the group totals after the loops.
                        currency dBaseAmount = 0;
                        double dMeterBilledCoveredCopies = 0;
                        currency dMeterBaseAmount = 0;

                        for (int bc = 0; bc < oMeterGroup.BaseCycleCharges.Count; bc++)
                        {
                            CoSCBillingMeterGroupBaseCycleCharge oBaseCycleCharge = oMeterGroup.BaseCycleCharges[bc];

                            // This statement object is reused via Reset for each cycle charge
                            // instead of being created anew.
                            oStatement.Reset("SCQBillingMeterGroupBaseCycleCharges");
                            oStatement.addDouble("BilledCoveredCopies", oBaseCycleCharge.BilledCoveredCopies);
                            oStatement.addDouble("CoveredCopies", oBaseCycleCharge.CoveredCopies);
                            oStatement.addDouble("NonAdjustedCoveredCopies", oBaseCycleCharge.NonAdjustedCoveredCopies);
                            oStatement.addCurrency("BaseAmount", oBaseCycleCharge.BaseAmount);
                            oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                            oStatement.addPreparedString("LastUpdate", "GETDATE()");

                            oStatement.Where.Append("BillingMeterGroupBaseCycleChargeID = [@BillingMeterGroupBaseCycleChargeID] ");
                            oStatement.Where.addInt("@BillingMeterGroupBaseCycleChargeID", oBaseCycleCharge.BillingMeterGroupBaseCycleChargeID);

                            Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);

                            dBilledCoveredCopies += oBaseCycleCharge.BilledCoveredCopies;
                            dBaseAmount += oBaseCycleCharge.BaseAmount;

                            oBaseCycleCharge = null;
                        }

                        for (int mc = 0; mc < oMeterGroup.Meters.Count; mc++)
                        {
                            CoSCBillingMeter oMeter = new CoSCBillingMeter();
                            oMeter = oMeterGroup.Meters[mc];

                            oStatement = new SQLStatement();
                            oStatement.Reset("SCQBillingMeters");

                            oStatement.addDouble("DistPercent", oMeter.DistPercent);

                            // The billable and used covered copy columns are included only when
                            // overage cycles are billed. Otherwise the statement leaves those
                            // columns out and the stored values stay.
                            if (oContract.BillOverageCycles)
                            {
                                oStatement.addDouble("DistBillableCopies", oMeter.DistBillableCopies);
                                oStatement.addDouble("DistUsedCoveredCopies", oMeter.DistUsedCoveredCopies);
                            }

                            oStatement.addDouble("DistBilledCoveredCopies", oMeter.DistBilledCoveredCopies);
                            oStatement.addZNInt("TrueUpBaseCycleChargeDetailID", oMeter.TrueUpBaseCycleChargeDetailID);

                            // NewActualMonthlyVolume is written only for meters whose load found a
                            // positive reading span.
                            if (oMeter.UpdateNewActualMonthlyVolume)
                            {
                                oStatement.addDouble("NewActualMonthlyVolume", oMeter.NewActualMonthlyVolume);
                            }
                            else
                            {
                                oStatement.addZNDouble("NewActualMonthlyVolume", 0);
                            }

                            oStatement.addCurrency("DistBaseAmount", oMeter.DistBaseAmount);
                            oStatement.addCurrency("DistOverageAmount", oMeter.DistOverageAmount);
                            oStatement.addCurrency("DistContractAdjOverageAmount", oMeter.DistContractAdjOverageAmount);
                            oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                            oStatement.addPreparedString("LastUpdate", "GETDATE()");

                            oStatement.Where.Append("BillingMeterID = [@BillingMeterID] ");
                            oStatement.Where.addInt("@BillingMeterID", oMeter.BillingMeterID);

                            Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);

                            dMeterBilledCoveredCopies += oMeter.DistBilledCoveredCopies;
                            dMeterBaseAmount += oMeter.DistBaseAmount;

                            ////////////////////////////////////////
                            //     Meter Base Cycle Charges
                            ////////////////////////////////////////

                            double dMBCCBilledCoveredCopies = 0;
                            // Sums of this meter's cycle charges, compared with the meter's own
                            // totals after the loop.
                            currency dMBCCBaseAmount = 0;

                            for (int mbcc = 0; mbcc < oMeter.BaseCycleCharges.Count; mbcc++)
                            {
                                CoSCBillingMeterBaseCycleCharge oMeterBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();
                                oMeterBaseCycleCharge = oMeter.BaseCycleCharges[mbcc];

                                oStatement.Reset("SCQBillingMeterBaseCycleCharges");
                                oStatement.addDouble("DistBilledCoveredCopies", oMeterBaseCycleCharge.DistBilledCoveredCopies);
                                oStatement.addCurrency("DistPercent", oMeterBaseCycleCharge.DistPercent);
                                oStatement.addCurrency("DistBaseAmount", oMeterBaseCycleCharge.DistBaseAmount);
                                oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                                oStatement.addPreparedString("LastUpdate", "GETDATE()");

                                // A cycle charge without an ID is inserted with its full key; one
                                // with an ID is updated in place. The insert adds the group,
                                // meter, detail and date columns, and the update does not.
                                if (oMeterBaseCycleCharge.BillingMeterBaseCycleChargeID == Basic.IDNull)
                                {
                                    oStatement.addInt("BillingMeterGroupID", oMeter.BillingMeterGroupID);
                                    oStatement.addInt("MeterDetailID", oMeter.MeterDetailID);
                                    oStatement.addInt("BillingMeterID", oMeter.BillingMeterID);
                                    oStatement.addInt("CycleChargeDetailID", oMeterBaseCycleCharge.CycleChargeDetailID);
                                    oStatement.addDateTime("BaseFromDate", oMeterBaseCycleCharge.BaseFromDate);
                                    // Takes back the day added on load, so the stored to-date is
                                    // inclusive again.
                                    oStatement.addDateTime("BaseToDate", oMeterBaseCycleCharge.BaseToDate.AddDays(-1));
                                    oStatement.addBool("Accrual", oMeterBaseCycleCharge.Accrual);


                                    oStatement.addString("CreatorID", Environment.Common.AppUserName);

                                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);

                                }
                                else
                                {
                                    oStatement.Where.Append("BillingMeterBaseCycleChargeID = [@BillingMeterBaseCycleChargeID] ");
                                    oStatement.Where.addInt("@BillingMeterBaseCycleChargeID", oMeterBaseCycleCharge.BillingMeterBaseCycleChargeID);

                                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);
                                }

                                dMBCCBilledCoveredCopies += oMeterBaseCycleCharge.DistBilledCoveredCopies;
                                dMBCCBaseAmount = dMBCCBaseAmount + oMeterBaseCycleCharge.DistBaseAmount;

                                oMeterBaseCycleCharge = null;
                            }

                            // Exact comparison: the meter's cycle charges must add up to its
                            // billed covered copies and base amount. Any difference throws inside
                            // the transaction.
                            if (dMBCCBilledCoveredCopies != oMeter.DistBilledCoveredCopies)
                            {
                                throw new DG.Exceptions.AssertionFailedException(oContract.ContractNumber + " - " + oMeter.BillingEquipment.EquipmentNumber + " - " + oMeter.MeterType + ": Sum of meter billed covered copies charges does not equal the meter billed covered copies");
                            }

                            if (dMBCCBaseAmount != oMeter.DistBaseAmount)
                            {
                                throw new DG.Exceptions.AssertionFailedException(oContract.ContractNumber + " - " + oMeter.BillingEquipment.EquipmentNumber + " - " + oMeter.MeterType + ": Sum of meter billed base amount charges does not equal the meter billed base amount");
                            }


                            oMeter = null;

                        } // end meters

                        //////////////////////////////////////////
                        ///         Mgs Overage Chargess
                        //////////////////////////////////////////


                        oStatement.Reset("SCQBillingOvgCharges");
                        // All tiers of the group are deleted and then reinserted, so the stored
                        // tiers always match the in-memory list.
                        oStatement.Where.Append("BillingMeterGroupID = [@BillingMeterGroupID]");
                        oStatement.Where.addInt("@BillingMeterGroupID", oMeterGroup.BillingMeterGroupID);

                        Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);

                        for (int oc = 0; oc < oMeterGroup.OvgCharges.Count; oc++)
                        {
                            CoSCBillingOvgCharge oOvgCharge = oMeterGroup.OvgCharges[oc];

                            oStatement.Reset("SCQBillingOvgCharges");

                            oStatement.addInt("BillingMeterGroupID", oMeterGroup.BillingMeterGroupID);
                            // Tiers are renumbered 1, 2, 3 by list position on every save.
                            oStatement.addInt("OverageDetailID", oc + 1);
                            oStatement.addDouble("OverageRate", oOvgCharge.OverageRate);
                            oStatement.addDouble("BilledCopies", oOvgCharge.BilledCopies);
                            oStatement.addCurrency("AmountBilled", oOvgCharge.AmountBilled);

                            // A group whose next overage method was NULL on load stores no next
                            // rate.
                            if (oMeterGroup.NextOvgMethod == -1)
                            {
                                oStatement.addZNDouble("NextOvgRate", 0);
                            }
                            else
                            {
                                oStatement.addDouble("NextOvgRate", oOvgCharge.NextOvgRate);
                            }

                            oStatement.addString("CreatorID", Environment.Common.AppUserName);
                            oStatement.addString("UpdatorID", Environment.Common.AppUserName);


                            Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);

                            oOvgCharge = null;
                        }


                        //////////////////////////////////////////
                        ///         Mg Cycle Validation
                        //////////////////////////////////////////
                        if (dMeterBilledCoveredCopies != oMeterGroup.BilledCoveredCopies)
                        {
                            // These four checks compare exact values, so a difference of a single
                            // copy or cent aborts the save before the commit.
                            throw new DG.Exceptions.AssertionFailedException(oContract.ContractNumber + " - " + oMeterGroup.ContractMeterGroup + ": Sum of meter billed covered copies does not equal the meter group billed covered copies");
                        }

                        if (dBilledCoveredCopies != oMeterGroup.BilledCoveredCopies)
                        {
                            throw new DG.Exceptions.AssertionFailedException(oContract.ContractNumber + " - " + oMeterGroup.ContractMeterGroup + ": Sum of meter group charges billed covered copies does not equal the meter group billed covered copies");
                        }

                        if (dMeterBaseAmount != oMeterGroup.BaseAmount)
                        {
                            throw new DG.Exceptions.AssertionFailedException(oContract.ContractNumber + " - " + oMeterGroup.ContractMeterGroup + ": Sum of meter billed base amount does not equal the meter group billed base amount");
                        }

                        if (dBaseAmount != oMeterGroup.BaseAmount)
                        {
                            throw new DG.Exceptions.AssertionFailedException(oContract.ContractNumber + " - " + oMeterGroup.ContractMeterGroup + ": Sum of meter group charges billed base amount does not equal the meter group billed base amount");
                        }

                        oMeterGroup = null;

                    } // end meter groups

                    /////////////////////////////////////////////
                    ///            Contract LEVEL BASE DISTRIBUTIONS
                    ///////////////////////////////////////////// 

                    oStatement.Reset("SCQBillingBases");
                    // Base distributions are replaced wholesale: delete all for the contract, then
                    // insert the current list numbered 1, 2, 3.
                    oStatement.Where.Append("BillingID = [@BillingID] AND ContractDetailID = [@ContractDetailID] ");
                    oStatement.Where.addInt("@BillingID", BillingID);
                    oStatement.Where.addInt("@ContractDetailID", oContract.ContractDetailID);
                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);

                    for (int bd = 0; bd < oContract.BaseDistributions.Count; bd++)
                    {
                        CoSCBillingDistribution oBaseDist = oContract.BaseDistributions[bd];

                        oStatement.Reset("SCQBillingBases");
                        oStatement.addInt("BillingID", BillingID);
                        oStatement.addInt("ContractDetailID", oContract.ContractDetailID);
                        oStatement.addInt("DetailID", bd + 1);

                        oStatement.addInt("GLID", oBaseDist.GLID);

                        oStatement.addZNInt("DeptID", oBaseDist.DeptID);

                        oStatement.addZNInt("BillingGLID", oBaseDist.BillingGLID);

                        oStatement.addZNInt("BillingDeptID", oBaseDist.BillingDeptID);

                        oStatement.addDouble("Distribution", oBaseDist.Distribution);

                        oStatement.addCurrency("Amount", oBaseDist.Amount);

                        oStatement.addZNInt("DiscGLID", oBaseDist.DiscGLID);

                        oStatement.addCurrency("DiscAmount", oBaseDist.DiscAmount);

                        oStatement.addInt("TaxFlagID", oBaseDist.TaxFlagID);

                        oStatement.addInt("TaxFlag", oBaseDist.TaxFlag);

                        oStatement.addZNInt("TaxCodeID", oBaseDist.TaxCodeID);
                        oStatement.addZNInt("TaxExemptCodeID", oBaseDist.TaxExemptCodeID);
                        oStatement.addBool("Taxable", oBaseDist.Taxable);
                        // Distributions with a location keep their own address. Others use the
                        // address of this billing's branch, with the branch's CustomerID as the
                        // location.
                        if (oBaseDist.LocationID > 0)
                        {
                            oStatement.addZNInt("LocationID", oBaseDist.LocationID);
                            oStatement.addString("Address", oBaseDist.Address);
                            oStatement.addString("City", oBaseDist.City);
                            oStatement.addString("State", oBaseDist.State);
                            oStatement.addString("Zip", oBaseDist.Zip);
                            oStatement.addString("County", oBaseDist.County);
                            oStatement.addString("Country", oBaseDist.Country);
                        }
                        else
                        {
                            CoGLBranch oBranch = CoConnection.Instance.GL.Branches.GetBranch(BranchID);
                            oStatement.addZNInt("LocationID", oBranch.CustomerID);
                            oStatement.addString("Address", oBranch.Address);
                            oStatement.addString("City", oBranch.City);
                            oStatement.addString("State", oBranch.State);
                            oStatement.addString("Zip", oBranch.Zip);
                            oStatement.addString("County", oBranch.County);
                            oStatement.addString("Country", oBranch.Country);
                            oBranch = null;
                        }

                        // A distribution code is required on every base row except contract and
                        // equipment adjustment rows. Those are built with a null code in
                        // PopulateDistributionsForBaseAndLease.
                        if (oBaseDist.BaseLevel != (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enContractAdjBaseAmount
                            && oBaseDist.BaseLevel != (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enEquipmentAdjBaseAmount
                            && oBaseDist.DistCodeID == Basic.IDNull)
                        {
                            throw new ApplicationException("DistCodeID is missing on SCQBillingBases");
                        }

                        oStatement.addInt("DistCodeID", oBaseDist.DistCodeID);

                        oStatement.addInt("BranchID", oBaseDist.BranchID);

                        oStatement.addInt("DivisionID", oBaseDist.DivisionID);

                        oStatement.addInt("BalanceSheetGroupID", oBaseDist.BalanceSheetGroupID);

                        oStatement.addInt("BaseLevel", oBaseDist.BaseLevel);

                        oStatement.addBool("Accrual", oBaseDist.Accrual);

                        oStatement.addString("CreatorID", Environment.Common.AppUserName);
                        oStatement.addString("UpdatorID", Environment.Common.AppUserName);

                        Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);

                        oBaseDist = null;
                    }

                    /////////////////////////////////////////////
                    ///            Contract LEVEL LEASE DISTRIBUTIONS
                    ///////////////////////////////////////////// 

                    oStatement.Reset("SCQBillingLeases");
                    // Lease distributions follow the same delete-then-insert pattern.
                    oStatement.Where.Append("BillingID = [@BillingID] AND ContractDetailID = [@ContractDetailID] ");
                    oStatement.Where.addInt("@BillingID", BillingID);
                    oStatement.Where.addInt("@ContractDetailID", oContract.ContractDetailID);
                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);

                    for (int ld = 0; ld < oContract.LeaseDistributions.Count; ld++)
                    {
                        CoSCBillingDistribution oLeaseDist = oContract.LeaseDistributions[ld];

                        oStatement.Reset("SCQBillingLeases");
                        oStatement.addInt("BillingID", BillingID);
                        oStatement.addInt("ContractDetailID", oContract.ContractDetailID);
                        oStatement.addInt("DetailID", ld + 1);

                        oStatement.addInt("GLID", oLeaseDist.GLID);
                        oStatement.addZNInt("DeptID", oLeaseDist.DeptID);
                        oStatement.addCurrency("Amount", oLeaseDist.Amount);
                        oStatement.addInt("TaxFlagID", oLeaseDist.TaxFlagID);
                        oStatement.addInt("TaxFlag", oLeaseDist.TaxFlag);
                        oStatement.addZNInt("TaxCodeID", oLeaseDist.TaxCodeID);
                        oStatement.addZNInt("TaxExemptCodeID", oLeaseDist.TaxExemptCodeID);
                        oStatement.addBool("Taxable", oLeaseDist.Taxable);
                        if (oLeaseDist.LocationID > 0)
                        {
                            oStatement.addZNInt("LocationID", oLeaseDist.LocationID);
                            oStatement.addString("Address", oLeaseDist.Address);
                            oStatement.addString("City", oLeaseDist.City);
                            oStatement.addString("State", oLeaseDist.State);
                            oStatement.addString("Zip", oLeaseDist.Zip);
                            oStatement.addString("County", oLeaseDist.County);
                            oStatement.addString("Country", oLeaseDist.Country);
                        }
                        else
                        {
                            CoGLBranch oBranch = CoConnection.Instance.GL.Branches.GetBranch(BranchID);
                            oStatement.addZNInt("LocationID", oBranch.CustomerID);
                            oStatement.addString("Address", oBranch.Address);
                            oStatement.addString("City", oBranch.City);
                            oStatement.addString("State", oBranch.State);
                            oStatement.addString("Zip", oBranch.Zip);
                            oStatement.addString("County", oBranch.County);
                            oStatement.addString("Country", oBranch.Country);
                            oBranch = null;
                        }
                        oStatement.addInt("BranchID", oLeaseDist.BranchID);
                        oStatement.addInt("DivisionID", oLeaseDist.DivisionID);
                        oStatement.addInt("BalanceSheetGroupID", oLeaseDist.BalanceSheetGroupID);
                        oStatement.addZNInt("DistCodeID", oLeaseDist.DistCodeID);
                        // The detail type separates lease, principal, interest and post-term rows
                        // written by the ExtendedTypeID 5 path.
                        oStatement.addInt("DistCodeDetailTypeID", (int)oLeaseDist.DistCodeDetailTypeID);
                        oStatement.addDouble("Distribution", oLeaseDist.Distribution);
                        oStatement.addBool("Accrual", oLeaseDist.Accrual);
                        oStatement.addString("CreatorID", Environment.Common.AppUserName);
                        oStatement.addString("UpdatorID", Environment.Common.AppUserName);

                        Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);

                        oLeaseDist = null;
                    }



                    /////////////////////////////////////////////
                    ///            Overage LEVEL DISTRIBUTIONS
                    ///////////////////////////////////////////// 

                    oStatement.Reset("SCQBillingOverages");
                    // Overage distributions follow the same delete-then-insert pattern.
                    oStatement.Where.Append("BillingID = [@BillingID] AND ContractDetailID = [@ContractDetailID] ");
                    oStatement.Where.addInt("@BillingID", BillingID);
                    oStatement.Where.addInt("@ContractDetailID", oContract.ContractDetailID);
                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);

                    for (int od = 0; od < oContract.OverageDistributions.Count; od++)
                    {
                        CoSCBillingDistribution oOverageDist = oContract.OverageDistributions[od];

                        oStatement.Reset("SCQBillingOverages");
                        oStatement.addInt("BillingID", BillingID);
                        oStatement.addInt("ContractDetailID", oContract.ContractDetailID);
                        oStatement.addInt("DetailID", od + 1);

                        oStatement.addInt("GLID", oOverageDist.GLID);

                        oStatement.addZNInt("DeptID", oOverageDist.DeptID);

                        oStatement.addDouble("Distribution", oOverageDist.Distribution);

                        // The group's level goes into OverageLevel and its record ID into
                        // BillingMeterGroupID, so meter-level overage rows point at their billing
                        // meter group.
                        oStatement.addInt("OverageLevel", oOverageDist.BaseLevel);

                        oStatement.addInt("BillingMeterGroupID", oOverageDist.BaseLevelRecordID);

                        oStatement.addCurrency("Amount", oOverageDist.Amount);

                        oStatement.addInt("TaxFlagID", oOverageDist.TaxFlagID);

                        oStatement.addInt("TaxFlag", oOverageDist.TaxFlag);

                        oStatement.addZNInt("TaxCodeID", oOverageDist.TaxCodeID);
                        oStatement.addZNInt("TaxExemptCodeID", oOverageDist.TaxExemptCodeID);
                        oStatement.addBool("Taxable", oOverageDist.Taxable);
                        if (oOverageDist.LocationID > 0)
                        {
                            oStatement.addZNInt("LocationID", oOverageDist.LocationID);
                            oStatement.addString("Address", oOverageDist.Address);
                            oStatement.addString("City", oOverageDist.City);
                            oStatement.addString("State", oOverageDist.State);
                            oStatement.addString("Zip", oOverageDist.Zip);
                            oStatement.addString("County", oOverageDist.County);
                            oStatement.addString("Country", oOverageDist.Country);
                        }
                        else
                        {
                            CoGLBranch oBranch = CoConnection.Instance.GL.Branches.GetBranch(BranchID);
                            oStatement.addZNInt("LocationID", oBranch.CustomerID);
                            oStatement.addString("Address", oBranch.Address);
                            oStatement.addString("City", oBranch.City);
                            oStatement.addString("State", oBranch.State);
                            oStatement.addString("Zip", oBranch.Zip);
                            oStatement.addString("County", oBranch.County);
                            oStatement.addString("Country", oBranch.Country);
                            oBranch = null;
                        }

                        oStatement.addInt("BranchID", oOverageDist.BranchID);

                        oStatement.addInt("DivisionID", oOverageDist.DivisionID);

                        oStatement.addInt("BalanceSheetGroupID", oOverageDist.BalanceSheetGroupID);
                        oStatement.addInt("DistributionMethodID", oOverageDist.DistributionMethodID);
                        oStatement.addString("CreatorID", Environment.Common.AppUserName);
                        oStatement.addString("UpdatorID", Environment.Common.AppUserName);

                        Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);

                        oOverageDist = null;
                    }

                    if (oContract.ContractOverageMinimums != null)
                    {
                        var oContractOverageMinimums = oContract.ContractOverageMinimums;

                        foreach (var oContractOverageMinimumDetails in oContractOverageMinimums.OverageMinimumBillingDetails)
                        {
                            // Each minimum billing detail runs UpdateAmountToBill inside the same
                            // transaction as the contract rows.
                            oContractOverageMinimumDetails.UpdateAmountToBill();
                        }
                    }
                } // end contracts

                ///============== TAX DETAILS ====================

                int iDetailCounter = 0;

                oStatement = new SQLStatement();
                oStatement.Reset("SCQBillingTaxDetails");
                oStatement.Where.Append("BillingID = [@BillingID]");
                oStatement.Where.addInt("@BillingID", BillingID);
                // Clears every tax detail of the billing before the inserts below.
                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete);

                // The WHERE part is reset so the inserts that follow carry no leftover condition.
                oStatement.Where.Reset();

                if (TaxDetails != null)
                {

                    for (int t = 0; t < TaxDetails.Count; t++)
                    {
                        // Only tax details flagged SaveMe are written, one row per distribution.
                        if (TaxDetails[t].SaveMe)
                        {

                            for (int d = 0; d < TaxDetails[t].Distributions.Count; d++)
                            {
                                // The counter runs across all tax details. A detail with two
                                // distributions gets rows 1 and 2, and the next detail's single
                                // distribution gets row 3.
                                iDetailCounter++;

                                oStatement.Reset("SCQBillingTaxDetails");
                                oStatement.addInt("BillingID", BillingID);
                                oStatement.addInt("DetailID", iDetailCounter);

                                oStatement.addInt("TaxAuthorityID", TaxDetails[t].TaxAuthorityID);
                                oStatement.addDouble("Rate", TaxDetails[t].Rate);
                                oStatement.addInt("TaxFlags", TaxDetails[t].TaxFlags);
                                oStatement.addZNInt("TaxFlagID", TaxDetails[t].TaxFlagID);
                                oStatement.addInt("TaxCodeID", TaxDetails[t].TaxCodeID);
                                oStatement.addZNInt("TaxExemptCodeID", TaxDetails[t].TaxExemptCodeID);
                                oStatement.addBool("Taxable", TaxDetails[t].Taxable);
                                oStatement.addZNInt("InvoiceExceptionID", TaxDetails[t].InvoiceExceptionID);
                                oStatement.addZNInt("ItemUnitExceptionID", TaxDetails[t].ItemUnitExceptionID);
                                oStatement.addZNInt("TaxFlagExceptionID", TaxDetails[t].TaxFlagExceptionID);
                                oStatement.addZNInt("BranchID", TaxDetails[t].Distributions[d].BranchID);
                                oStatement.addZNInt("DivisionID", TaxDetails[t].Distributions[d].DivisionID);
                                oStatement.addInt("BalanceSheetGroupID", TaxDetails[t].Distributions[d].BalanceSheetGroupID);
                                oStatement.addCurrency("Taxed", TaxDetails[t].Distributions[d].Taxed);
                                oStatement.addCurrency("NonTaxed", TaxDetails[t].Distributions[d].NonTaxed);
                                oStatement.addInt("DetailType", TaxDetails[t].Distributions[d].DetailType);
                                oStatement.addCurrency("Amount", TaxDetails[t].Distributions[d].Amount);
                                // The row's GL account is the tax detail's liability account.
                                oStatement.addInt("GLID", TaxDetails[t].LiabilityGLID);

                                oStatement.addString("UpdatorID", Environment.Common.AppUserName);
                                oStatement.addString("CreatorID", Environment.Common.AppUserName);

                                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);
                            }
                        }
                    }
                }
                oStatement = null;

                // Commits through the same tag used to begin, passing the flag by ref again.
                Connection.CommitTrans("CoSCQBilling.Save", ref bAlreadyInTrans);

            }// end try
            finally
            {
                // Reached on success and on failure. After a failed step the flag is still true
                // and the work is rolled back.
                if (bAlreadyInTrans)
                {
                    Connection.RollbackTrans("CoSCQBilling.Save", bAlreadyInTrans);
                }
            }
        } // end save method


        /// <summary>
        /// Populates distributions for the contract 
        /// </summary>
        /// <param name="oBillingContract"></param>
        /// <param name="oQb"></param>
        public void PopulateDistributions(CoSCBillingContract oBillingContract, CoSCQBilling oQb)
        {

            // Base and lease groups are built when base cycles are billed or services are billed.
            // Overage groups are built separately below.
            if (oBillingContract.BillBaseCycles || oBillingContract.BillForServices)
            {
                PopulateDistributionsForBaseAndLease(oBillingContract, oQb);
            }

            if (oBillingContract.BillOverageCycles)
            {
                // The overage pass can add meter-level base groups for a final overage cycle, so
                // it runs before the base groups are turned into distributions below.
                PopulateDistributionsForOverages(oBillingContract, oQb);
            }

            //Final distribution grouping combine distributions
            for (int bdg = 0; bdg < oBillingContract.BaseDistributionGroups.Count; bdg++)
            {
                //Populate distributions specific to distribution group
                CoSCBillingDistributionGroup oBaseDistributionGroup = oBillingContract.BaseDistributionGroups[bdg];
                // A group with no distributions yet is populated from its distribution code, with
                // a null template.
                if (oBaseDistributionGroup.Distributions.Count == 0)
                {
                    oBaseDistributionGroup.PopulateBaseDistributions(oBillingContract, (CoSCBillingDistributionList)null);

                    //Now go through other distribution groups and see if they want to use this one
                    for (int bdg2 = bdg + 1; bdg2 < oBillingContract.BaseDistributionGroups.Count; bdg2++)
                    {
                        // Later groups with the same distribution code are populated from this
                        // group's distributions as a template, and so skip the loop's own
                        // population step.
                        if (oBillingContract.BaseDistributionGroups[bdg2].BaseDistributionCodeID == oBaseDistributionGroup.BaseDistributionCodeID)
                        {
                            oBillingContract.BaseDistributionGroups[bdg2].PopulateBaseDistributions(oBillingContract, oBaseDistributionGroup.Distributions);
                        }
                    }
                }
            }

            //Everything is populated, combine distributions
            for (int bdg = 0; bdg < oBillingContract.BaseDistributionGroups.Count; bdg++)
            {
                CoSCBillingDistributionGroup oBaseDistributionGroup = oBillingContract.BaseDistributionGroups[bdg];

                for (int bd = 0; bd < oBaseDistributionGroup.Distributions.Count; bd++)
                {
                    CoSCBillingDistribution oBaseDist = new CoSCBillingDistribution();
                    CoSCBillingDistribution oDistHandle = oBaseDistributionGroup.Distributions[bd];

                    // Distributions are dropped only when their group allows removal and both the
                    // amount and the discount are zero.
                    if (oBaseDistributionGroup.RemoveIfAmountIsZero == false || oDistHandle.Amount != 0 || oDistHandle.DiscAmount != 0)
                    {

                        oBaseDist.GLID = oDistHandle.GLID;
                        oBaseDist.DeptID = oDistHandle.DeptID;
                        oBaseDist.BillingGLID = oDistHandle.BillingGLID;
                        oBaseDist.BillingDeptID = oDistHandle.BillingDeptID;
                        oBaseDist.AccrualGLID = oDistHandle.AccrualGLID;
                        oBaseDist.AccrualDeptID = oDistHandle.AccrualDeptID;
                        oBaseDist.Distribution = oDistHandle.Distribution;
                        oBaseDist.DiscGLID = oDistHandle.DiscGLID;
                        oBaseDist.DistCodeID = oDistHandle.DistCodeID;
                        oBaseDist.BaseLevel = oDistHandle.BaseLevel;
                        oBaseDist.TaxCodeID = oDistHandle.TaxCodeID;
                        oBaseDist.TaxExemptCodeID = oDistHandle.TaxExemptCodeID;
                        oBaseDist.Taxable = oDistHandle.Taxable;
                        oBaseDist.LocationID = oDistHandle.LocationID;
                        oBaseDist.Address = oDistHandle.Address;
                        oBaseDist.City = oDistHandle.City;
                        oBaseDist.State = oDistHandle.State;
                        oBaseDist.Zip = oDistHandle.Zip;
                        oBaseDist.County = oDistHandle.County;
                        oBaseDist.Country = oDistHandle.Country;
                        oBaseDist.TaxFlagID = oDistHandle.TaxFlagID;
                        oBaseDist.TaxFlag = oDistHandle.TaxFlag;
                        oBaseDist.BranchID = oDistHandle.BranchID;
                        oBaseDist.DivisionID = oDistHandle.DivisionID;
                        oBaseDist.BalanceSheetGroupID = oDistHandle.BalanceSheetGroupID;
                        oBaseDist.Amount = oDistHandle.Amount;
                        oBaseDist.DiscAmount = oDistHandle.DiscAmount;
                        oBaseDist.Accrual = oDistHandle.Accrual;

                        oBillingContract.BaseDistributions.Add(oBaseDist);

                        // Net of discount. An amount of 200 with a discount of 20 adds 180.
                        oBillingContract.TotalOfAllDistributions += (oBaseDist.Amount - oBaseDist.DiscAmount);
                    }
                    oBaseDist = null;
                    oDistHandle = null;
                }
            }

            ///-------------------------------------
            ///        LEASE DISTRIBUTIONS 
            ///-------------------------------------


            //Lease distribution only works for type interim
            // currently, base and lease don't use the same type of distribution groups
            //The reason for the current distribution groups is A) accrual and B) multiple taxcodes, both of which lease dont use.
            if (oBillingContract.ExtendedTypeID == 5)
            {
                // Lease groups are turned into distributions here only for ExtendedTypeID 5. For
                // every other type, PopulateDistributionsForBaseAndLease has already added them
                // straight to LeaseDistributions.
                for (int ldg = 0; ldg < oBillingContract.LeaseDistributionGroups.Count; ldg++)
                {
                    //Populate distributions specific to distribution group
                    CoSCBillingDistributionGroup oLeaseDistributionGroup = oBillingContract.LeaseDistributionGroups[ldg];
                    if (oLeaseDistributionGroup.Distributions.Count == 0)
                    {
                        oLeaseDistributionGroup.PopulateBaseDistributions(oBillingContract, (CoSCBillingDistributionList)null);

                        //Now go through other distribution groups and see if they want to use this one
                        for (int ldg2 = ldg + 1; ldg2 < oBillingContract.LeaseDistributionGroups.Count; ldg2++)
                        {
                            // Reusing a lease template also requires the same detail type, so
                            // lease, principal, interest and post-term groups never share
                            // distributions.
                            if (oBillingContract.LeaseDistributionGroups[ldg2].BaseDistributionCodeID == oLeaseDistributionGroup.BaseDistributionCodeID
                                    && oBillingContract.LeaseDistributionGroups[ldg2].DistCodeDetailTypeID == oLeaseDistributionGroup.DistCodeDetailTypeID)
                            {
                                oBillingContract.LeaseDistributionGroups[ldg2].PopulateBaseDistributions(oBillingContract, oLeaseDistributionGroup.Distributions);
                            }
                        }
                    }
                }

                //Everything is populated, combine distributions
                for (int ldg = 0; ldg < oBillingContract.LeaseDistributionGroups.Count; ldg++)
                {
                    CoSCBillingDistributionGroup oLeaseDistributionGroup = oBillingContract.LeaseDistributionGroups[ldg];

                    for (int ld = 0; ld < oLeaseDistributionGroup.Distributions.Count; ld++)
                    {
                        CoSCBillingDistribution oLeaseDist = new CoSCBillingDistribution();
                        CoSCBillingDistribution oDistHandle = oLeaseDistributionGroup.Distributions[ld];

                        // Lease distributions are filtered on amount alone; discounts do not count
                        // here.
                        if (oLeaseDistributionGroup.RemoveIfAmountIsZero == false || oDistHandle.Amount != 0)
                        {

                            oLeaseDist.GLID = oDistHandle.GLID;
                            oLeaseDist.DeptID = oDistHandle.DeptID;
                            oLeaseDist.BillingGLID = oDistHandle.BillingGLID;
                            oLeaseDist.BillingDeptID = oDistHandle.BillingDeptID;
                            oLeaseDist.AccrualGLID = oDistHandle.AccrualGLID;
                            oLeaseDist.AccrualDeptID = oDistHandle.AccrualDeptID;
                            oLeaseDist.Distribution = oDistHandle.Distribution;
                            oLeaseDist.DiscGLID = oDistHandle.DiscGLID;
                            oLeaseDist.DistCodeID = oDistHandle.DistCodeID;
                            oLeaseDist.BaseLevel = oDistHandle.BaseLevel;
                            oLeaseDist.TaxCodeID = oDistHandle.TaxCodeID;
                            oLeaseDist.TaxExemptCodeID = oDistHandle.TaxExemptCodeID;
                            oLeaseDist.Taxable = oDistHandle.Taxable;
                            oLeaseDist.LocationID = oDistHandle.LocationID;
                            oLeaseDist.Address = oDistHandle.Address;
                            oLeaseDist.City = oDistHandle.City;
                            oLeaseDist.State = oDistHandle.State;
                            oLeaseDist.Zip = oDistHandle.Zip;
                            oLeaseDist.County = oDistHandle.County;
                            oLeaseDist.Country = oDistHandle.Country;
                            oLeaseDist.TaxFlagID = oDistHandle.TaxFlagID;
                            oLeaseDist.TaxFlag = oDistHandle.TaxFlag;
                            oLeaseDist.BranchID = oDistHandle.BranchID;
                            oLeaseDist.DivisionID = oDistHandle.DivisionID;
                            oLeaseDist.BalanceSheetGroupID = oDistHandle.BalanceSheetGroupID;
                            oLeaseDist.Amount = oDistHandle.Amount;
                            oLeaseDist.DiscAmount = oDistHandle.DiscAmount;
                            oLeaseDist.Accrual = oDistHandle.Accrual;
                            oLeaseDist.DistCodeDetailTypeID = oDistHandle.DistCodeDetailTypeID;
                            oBillingContract.LeaseDistributions.Add(oLeaseDist);

                            // Lease adds its full amount to the total, with no discount netting.
                            oBillingContract.TotalOfAllDistributions += oLeaseDist.Amount;
                        }
                        oLeaseDist = null;
                        oDistHandle = null;
                    }
                }
            } //end lease distributions
        } //end PopulateDistributions method

        /// <summary>
        /// Returns a matching object or creates a new one and returns that.
        /// </summary>
        /// <param name="oBillingContract"></param>
        /// <param name="bAccrual"></param>
        /// <param name="iBaseLevel"></param>
        /// <param name="iDistCodeID"></param>
        /// <param name="iBranchID"></param>
        /// <param name="iDivisionID"></param>
        /// <param name="iBalanceSheetGroupID"></param>
        /// <param name="iTaxCodeID"></param>
        /// <param name="iTaxExemptCodeID"></param>
        /// <param name="bTaxable"></param>
        /// <param name="iLocationID"></param>
        /// <param name="sAddress"></param>
        /// <param name="sCity"></param>
        /// <param name="sState"></param>
        /// <param name="sZip"></param>
        /// <param name="sCounty"></param>
        /// <param name="sCountry"></param>
        /// <param name="iDistCodeDetailTypeID"></param>
        /// <returns></returns>
        private CoSCBillingDistributionGroup FindOrCreateLeaseDistributionGroup(CoSCBillingContract oBillingContract,
        bool bAccrual,
        int iBaseLevel,
        int iDistCodeID,
        int iBranchID,
        int iDivisionID,
        int iBalanceSheetGroupID,
        int iTaxCodeID,
        int iTaxExemptCodeID,
        bool bTaxable,
        int iLocationID,
        string sAddress,
        string sCity,
        string sState,
        string sZip,
        string sCounty,
        string sCountry,
        CoSCContractBaseDistributionDetail.enumDistCodeDetailType iDistCodeDetailTypeID)
        {
            // Returns an existing lease group when every key matches; otherwise it creates and
            // registers a new one.
            CoSCBillingDistributionGroup oDistGroup = null;

            for (int d = 0; d < oBillingContract.LeaseDistributionGroups.Count; d++)
            {
                CoSCBillingDistributionGroup oCurrentDistGroup = oBillingContract.LeaseDistributionGroups[d];

                // Balance sheet group and accrual are not matching keys, so a group that is found
                // keeps the values it was created with.
                if (oCurrentDistGroup.BaseLevel == iBaseLevel
                    && iDistCodeID == oCurrentDistGroup.BaseDistributionCodeID
                    && iBranchID == oCurrentDistGroup.BranchID
                    && iDivisionID == oCurrentDistGroup.DivisionID
                    && iTaxCodeID == oCurrentDistGroup.TaxCodeID
                    && iLocationID == oCurrentDistGroup.LocationID
                    && iTaxExemptCodeID == oCurrentDistGroup.TaxExemptCodeID
                    && bTaxable == oCurrentDistGroup.Taxable
                    && iDistCodeDetailTypeID == oCurrentDistGroup.DistCodeDetailTypeID)
                {
                    oDistGroup = oCurrentDistGroup;
                    break;
                }
                oCurrentDistGroup = null;
            }

            if (oDistGroup == null)
            {
                oDistGroup = new CoSCBillingDistributionGroup();
                oDistGroup.BranchID = iBranchID;
                oDistGroup.DivisionID = iDivisionID;
                oDistGroup.BalanceSheetGroupID = iBalanceSheetGroupID;
                oDistGroup.BaseDistributionCodeID = iDistCodeID;
                oDistGroup.TaxCodeID = iTaxCodeID;
                oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                oDistGroup.Taxable = bTaxable;
                oDistGroup.LocationID = iLocationID;
                oDistGroup.Address = sAddress;
                oDistGroup.City = sCity;
                oDistGroup.State = sState;
                oDistGroup.Zip = sZip;
                oDistGroup.County = sCounty;
                oDistGroup.Country = sCountry;
                oDistGroup.BaseLevel = iBaseLevel;
                oDistGroup.Accrual = bAccrual;
                oDistGroup.DistCodeDetailTypeID = iDistCodeDetailTypeID;
                // New groups are added to the contract's list, so the next call with the same keys
                // finds them.
                oBillingContract.LeaseDistributionGroups.Add(oDistGroup);
            }

            return oDistGroup;
        }

        /// <summary>
        /// Populates distributions for the contract base and lease
        /// </summary>
        /// <param name="oBillingContract"></param>
        public void PopulateDistributionsForBaseAndLease(CoSCBillingContract oBillingContract, CoSCQBilling oQb)
        {

            CoSCBillingEquipment oEquipment = null;
            CoSCBillingMeterGroup oMeterGroup = null;
            currency cTotalAmount = 0;
            CoSCBillingDistributionGroup oDistGroup = null;
            CoSCBillingDistributionGroup oExistingDistGroup = null;
            int iTaxCodeID = Basic.IDNull;
            int iTaxExemptCodeID = Basic.IDNull;
            bool bTaxable = false;
            int iLocationID = Basic.IDNull;
            string Address = string.Empty;
            string City = string.Empty;
            string State = string.Empty;
            string Zip = string.Empty;
            string County = string.Empty;
            string Country = string.Empty;

            #region BASE DISTRIBUTIONS

            //If there are individual base rates, sum them
            if (oBillingContract.SumIndividualBaseRates
                    || oBillingContract.LeaseSumIndividualAmounts
                    || oBillingContract.ExtendedTypeID == 5)
            {
                // The equipment loop runs when individual base rates are summed, when individual
                // lease amounts are summed, or for ExtendedTypeID 5. Base and lease parts each
                // check their own conditions inside.
                for (int e = 0; e < oBillingContract.Equipments.Count; e++)
                {
                    oEquipment = oBillingContract.Equipments[e];
                    oDistGroup = null;

                    #region BASE DISTRIBUTIONS INDIVIDUAL BILLING RATE

                    if (oBillingContract.SumIndividualBaseRates)
                    {
                        // The equipment's tax code is used only when individual tax codes are on
                        // and the equipment has one. Otherwise the contract's tax code applies.
                        iTaxCodeID = (oBillingContract.UseIndividualTaxCodes == true && oEquipment.TaxCodeID != Basic.IDNull ? oEquipment.TaxCodeID : oBillingContract.TaxCodeID);

                        // If Individual Taxing is on, Individual Tax is on and this equipment has a Location, then use Address of Location instead of default Billing.
                        if (oBillingContract.UseIndividualTaxCodes || TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI).Properties.GetBoolValue("Enabled") == false)
                        {
                            // Equipment address applies when individual tax codes are on or the
                            // DGI engine reports Enabled as false. With neither, all equipment
                            // falls to the billing ship-to address and so can share one group.
                            if (oEquipment.LocationID != Basic.IDNull)
                            {
                                iLocationID = oEquipment.LocationID;
                                Address = oEquipment.Address;
                                City = oEquipment.City;
                                State = oEquipment.State;
                                Zip = oEquipment.Zip;
                                County = "";
                                Country = oEquipment.Country;
                            }
                            else
                            { //Go Get Default Billing Address, because Machine could have a Location with no data.
                                // The fallback location ID is the billing's CustomerID.
                                iLocationID = oQb.CustomerID;
                                Address = oQb.ShipToAddress;
                                City = oQb.ShipToCity;
                                State = oQb.ShipToState;
                                Zip = oQb.ShipToZip;
                                County = "";
                                Country = oQb.ShipToCountry;
                            }
                        }
                        else
                        {//Go Get Default Billing Address, because we aren't using Individual Tax and we can keep them at the same Distribution because they will all be taxed the same.
                            iLocationID = oQb.CustomerID;
                            Address = oQb.ShipToAddress;
                            City = oQb.ShipToCity;
                            State = oQb.ShipToState;
                            Zip = oQb.ShipToZip;
                            County = "";
                            Country = oQb.ShipToCountry;
                        }

                        // The exempt code and taxable flag always come from the equipment, even
                        // when the tax code and address come from the contract or billing.
                        iTaxExemptCodeID = oEquipment.TaxExemptCodeID;
                        bTaxable = oEquipment.Taxable;

                        // Equipment of detail type 2 adds nothing to an equipment-level base
                        // group. Its amounts are handled in the lease part below.
                        if (oEquipment.ContractDetailTypeID != 2)
                        {
                            for (int bd = 0; bd < oBillingContract.BaseDistributionGroups.Count; bd++)
                            {
                                oExistingDistGroup = oBillingContract.BaseDistributionGroups[bd];

                                // Groups match on level, distribution code, branch, division, tax
                                // code, location, exempt code and taxable flag. Equipment
                                // differing in any of these gets its own group.
                                if (oExistingDistGroup.BaseLevel == (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enEquipment
                                    && oEquipment.BaseDistCodeID == oExistingDistGroup.BaseDistributionCodeID
                                    && oEquipment.BranchID == oExistingDistGroup.BranchID
                                    && oEquipment.DivisionID == oExistingDistGroup.DivisionID
                                    && iTaxCodeID == oExistingDistGroup.TaxCodeID
                                    && iLocationID == oExistingDistGroup.LocationID
                                    && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                                    && bTaxable == oExistingDistGroup.Taxable)
                                {
                                    oDistGroup = oExistingDistGroup;
                                    break;
                                }
                                oExistingDistGroup = null;
                            }

                            if (oDistGroup == null)
                            {
                                oDistGroup = new CoSCBillingDistributionGroup();
                                oDistGroup.BranchID = oEquipment.BranchID;
                                oDistGroup.DivisionID = oEquipment.DivisionID;
                                oDistGroup.BalanceSheetGroupID = oEquipment.BalanceSheetGroupID;
                                oDistGroup.BaseDistributionCodeID = oEquipment.BaseDistCodeID;
                                oDistGroup.TaxCodeID = iTaxCodeID;
                                oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                                oDistGroup.Taxable = bTaxable;
                                oDistGroup.LocationID = iLocationID;
                                oDistGroup.Address = Address;
                                oDistGroup.City = City;
                                oDistGroup.State = State;
                                oDistGroup.Zip = Zip;
                                oDistGroup.County = County;
                                oDistGroup.Country = Country;
                                oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enEquipment;
                                oDistGroup.Accrual = oBillingContract.Accrual;
                                oBillingContract.BaseDistributionGroups.Add(oDistGroup);
                            }

                            // Amounts accumulate, so three machines of 50, 50 and -10 in one group
                            // give 90.
                            oDistGroup.Amount += oEquipment.BaseAmount;  //This can be a positive or negative number
                        }


                        //Proration Credit Amount should distribute here as well.
                        if (oEquipment.DistContractAdjBaseAmount != 0)
                        {
                            // Adjustment groups match without a distribution code, so adjustments
                            // from different codes merge when the tax and location keys agree.
                            oDistGroup = null;
                            for (int d = 0; d < oBillingContract.BaseAdjDistributionGroups.Count; d++)
                            {
                                oExistingDistGroup = oBillingContract.BaseAdjDistributionGroups[d];

                                if (oExistingDistGroup.BaseLevel == (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enEquipmentAdjBaseAmount
                                    && oEquipment.BranchID == oExistingDistGroup.BranchID
                                    && oEquipment.DivisionID == oExistingDistGroup.DivisionID
                                    && iTaxCodeID == oExistingDistGroup.TaxCodeID
                                    && iLocationID == oExistingDistGroup.LocationID
                                    && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                                    && bTaxable == oExistingDistGroup.Taxable)
                                {
                                    oDistGroup = oExistingDistGroup;
                                    break;
                                }
                                oExistingDistGroup = null;
                            }

                            if (oDistGroup == null)
                            {
                                oDistGroup = new CoSCBillingDistributionGroup();
                                oDistGroup.BranchID = oEquipment.BranchID;
                                oDistGroup.DivisionID = oEquipment.DivisionID;
                                oDistGroup.BalanceSheetGroupID = oEquipment.BalanceSheetGroupID;
                                oDistGroup.TaxCodeID = iTaxCodeID;
                                oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                                oDistGroup.Taxable = bTaxable;
                                oDistGroup.LocationID = iLocationID;
                                oDistGroup.Address = Address;
                                oDistGroup.City = City;
                                oDistGroup.State = State;
                                oDistGroup.Zip = Zip;
                                oDistGroup.County = County;
                                oDistGroup.Country = Country;
                                oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enEquipmentAdjBaseAmount;
                                oBillingContract.BaseAdjDistributionGroups.Add(oDistGroup);
                            }

                            oDistGroup.Amount += oEquipment.DistContractAdjBaseAmount;  //This can be a positive or negative number
                        }
                    }
                    #endregion

                    // The lease part runs when the equipment has a lease amount and individual
                    // lease amounts are summed, or when the equipment is detail type 2.
                    if ((oEquipment.LeaseAmount != 0 && oBillingContract.LeaseSumIndividualAmounts)
                            || oEquipment.ContractDetailTypeID == 2)
                    {

                        #region LEASE DISTRIBUTIONS

                        oDistGroup = null;

                        // Lease uses its own individual-tax-code switch, separate from the one
                        // used for base.
                        iTaxCodeID = (oBillingContract.LeaseUseIndividualTaxCodes == true && oEquipment.TaxCodeID != Basic.IDNull ? oEquipment.TaxCodeID : oBillingContract.TaxCodeID);

                        // If Individual Taxing is on, Individual Tax is on and this equipment has a Location, then use Address of Location instead of default Billing.
                        if (oBillingContract.LeaseUseIndividualTaxCodes || TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI).Properties.GetBoolValue("Enabled") == false)
                        {
                            if (oEquipment.LocationID != Basic.IDNull)
                            {
                                iLocationID = oEquipment.LocationID;
                                Address = oEquipment.Address;
                                City = oEquipment.City;
                                State = oEquipment.State;
                                Zip = oEquipment.Zip;
                                County = "";
                                Country = oEquipment.Country;
                            }
                            else
                            { //Go Get Default Billing Address, because Machine could have a Location with no data.
                                iLocationID = oQb.CustomerID;
                                Address = oQb.ShipToAddress;
                                City = oQb.ShipToCity;
                                State = oQb.ShipToState;
                                Zip = oQb.ShipToZip;
                                County = "";
                                Country = oQb.ShipToCountry;
                            }
                        }
                        else
                        {//Go Get Default Billing Address, because we aren't using Individual Tax and we can keep them at the same Distribution because they will all be taxed the same.
                            iLocationID = oQb.CustomerID;
                            Address = oQb.ShipToAddress;
                            City = oQb.ShipToCity;
                            State = oQb.ShipToState;
                            Zip = oQb.ShipToZip;
                            County = "";
                            Country = oQb.ShipToCountry;
                        }

                        iTaxExemptCodeID = oEquipment.TaxExemptCodeID;
                        bTaxable = oEquipment.Taxable;

                        if (oEquipment.ContractDetailTypeID != 2)
                        {
                            for (int ld = 0; ld < oBillingContract.LeaseDistributionGroups.Count; ld++)
                            {
                                oExistingDistGroup = oBillingContract.LeaseDistributionGroups[ld];

                                // Non-type-2 lease amounts gather in contract-level lease groups
                                // keyed by branch, division, tax and location.
                                if (oExistingDistGroup.BaseLevel == (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enContract //lease level type in the middle of base matching method for now
                                        && oEquipment.BranchID == oExistingDistGroup.BranchID
                                        && oEquipment.DivisionID == oExistingDistGroup.DivisionID
                                        && iTaxCodeID == oExistingDistGroup.TaxCodeID
                                        && iLocationID == oExistingDistGroup.LocationID
                                        && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                                        && bTaxable == oExistingDistGroup.Taxable)
                                {
                                    oDistGroup = oExistingDistGroup;
                                    break;
                                }
                                oExistingDistGroup = null;
                            }

                            if (oDistGroup == null)
                            {
                                oDistGroup = new CoSCBillingDistributionGroup();
                                oDistGroup.BranchID = oEquipment.BranchID;
                                // New lease groups take the equipment's lease division and lease
                                // balance sheet group.
                                oDistGroup.DivisionID = oEquipment.LeaseDivisionID;
                                oDistGroup.BalanceSheetGroupID = oEquipment.LeaseBalanceSheetGroupID;
                                oDistGroup.TaxCodeID = iTaxCodeID;
                                oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                                oDistGroup.Taxable = bTaxable;
                                oDistGroup.LocationID = iLocationID;
                                oDistGroup.Address = Address;
                                oDistGroup.City = City;
                                oDistGroup.State = State;
                                oDistGroup.Zip = Zip;
                                oDistGroup.County = County;
                                oDistGroup.Country = Country;
                                oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enContract; //Lease type distribution
                                oBillingContract.LeaseDistributionGroups.Add(oDistGroup);
                            }

                            oDistGroup.Amount += oEquipment.LeaseAmount;  //This can be a positive or negative number

                        }
                        else // clone of base distribution groups but for placed interim and with cyle charge data used
                        {
                            // Type 2 equipment is split per cycle charge by its distribution type
                            // into machine-level lease groups.
                            for (int ebcc = 0; ebcc < oEquipment.BaseCycleCharges.Count; ebcc++)
                            {
                                CoSCBillingEquipmentBaseCycleCharge oBaseCC = oEquipment.BaseCycleCharges[ebcc];
                                if (oBaseCC.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease)
                                {
                                    // Lease and post-term lease cycles add their LeaseAmount to
                                    // groups carrying the contract's accrual flag.
                                    oDistGroup = FindOrCreateLeaseDistributionGroup(oBillingContract, oBillingContract.Accrual, (int)CoSCContractBaseLeaseDistributionGroup.enumBaseLevel.enMachine,
                                        oEquipment.BaseDistCodeID, oEquipment.BranchID, oEquipment.DivisionID, oEquipment.BalanceSheetGroupID, iTaxCodeID, iTaxExemptCodeID, bTaxable,
                                        iLocationID, Address, City, State, Zip, County, Country, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease);
                                    oDistGroup.Amount += oBaseCC.LeaseAmount;  //This can be a positive or negative number
                                }
                                if (oBaseCC.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                                {
                                    if (oBaseCC.PrincipalAmount != 0)
                                    {
                                        // Principal and interest go to separate groups, created
                                        // only for non-zero parts. Principal 80 with interest 20
                                        // gives two groups. Principal is always created
                                        // non-accrual and interest with the contract's accrual.
                                        oDistGroup = FindOrCreateLeaseDistributionGroup(oBillingContract, false, (int)CoSCContractBaseLeaseDistributionGroup.enumBaseLevel.enMachine,
                                            oEquipment.BaseDistCodeID, oEquipment.BranchID, oEquipment.DivisionID, oEquipment.BalanceSheetGroupID, iTaxCodeID, iTaxExemptCodeID, bTaxable,
                                            iLocationID, Address, City, State, Zip, County, Country, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enPrincipal);
                                        oDistGroup.Amount += oBaseCC.PrincipalAmount;  //This can be a positive or negative number
                                    }
                                    if (oBaseCC.InterestAmount != 0)
                                    {
                                        oDistGroup = FindOrCreateLeaseDistributionGroup(oBillingContract, oBillingContract.Accrual, (int)CoSCContractBaseLeaseDistributionGroup.enumBaseLevel.enMachine,
                                            oEquipment.BaseDistCodeID, oEquipment.BranchID, oEquipment.DivisionID, oEquipment.BalanceSheetGroupID, iTaxCodeID, iTaxExemptCodeID, bTaxable,
                                            iLocationID, Address, City, State, Zip, County, Country, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterest);
                                        oDistGroup.Amount += oBaseCC.InterestAmount;  //This can be a positive or negative number
                                    }
                                }
                                if (oBaseCC.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm)
                                {
                                    oDistGroup = FindOrCreateLeaseDistributionGroup(oBillingContract, oBillingContract.Accrual, (int)CoSCContractBaseLeaseDistributionGroup.enumBaseLevel.enMachine,
                                        oEquipment.BaseDistCodeID, oEquipment.BranchID, oEquipment.DivisionID, oEquipment.BalanceSheetGroupID, iTaxCodeID, iTaxExemptCodeID, bTaxable,
                                        iLocationID, Address, City, State, Zip, County, Country, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm);
                                    oDistGroup.Amount += oBaseCC.LeaseAmount;  //This can be a positive or negative number
                                }

                            }
                        }

                        #endregion
                    }
                }
            }

            //Add total amount for this contract with default billing address
            if (oBillingContract.SumIndividualBaseRates == false)
            {
                // Without individual base rates, the whole contract base and discount go into one
                // contract-level group at the billing ship-to address.
                oDistGroup = new CoSCBillingDistributionGroup();
                oDistGroup.BranchID = oBillingContract.BranchID;
                oDistGroup.DivisionID = oBillingContract.DivisionID;
                oDistGroup.BalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
                oDistGroup.BaseDistributionCodeID = oBillingContract.BaseDistCodeID;
                oDistGroup.TaxCodeID = oBillingContract.TaxCodeID;
                oDistGroup.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
                oDistGroup.Taxable = oBillingContract.Taxable;
                // The location ID is the inherited _lngLocationID, while the address fields come
                // from this billing's ship-to.
                oDistGroup.LocationID = _lngLocationID;
                oDistGroup.Address = ShipToAddress;
                oDistGroup.City = ShipToCity;
                oDistGroup.State = ShipToState;
                oDistGroup.Zip = ShipToZip;
                oDistGroup.County = "";
                oDistGroup.Country = ShipToCountry;
                oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enContract;
                oDistGroup.Amount = oBillingContract.BaseAmount;
                oDistGroup.DiscAmount = oBillingContract.DiscAmount;
                oDistGroup.Accrual = oBillingContract.Accrual;
                oBillingContract.BaseDistributionGroups.Add(oDistGroup);

                #region ALL ADJUSTMENT DISTRIBUTION
                //Adjustments
                if (oBillingContract.ContractAdjBaseAmount != 0)
                {
                    // A non-zero contract adjustment gets its own adjustment group at the ship-to
                    // address.
                    oDistGroup = new CoSCBillingDistributionGroup();
                    oDistGroup.BranchID = oBillingContract.BranchID;
                    oDistGroup.DivisionID = oBillingContract.DivisionID;
                    oDistGroup.BalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
                    oDistGroup.TaxCodeID = oBillingContract.TaxCodeID;
                    oDistGroup.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
                    oDistGroup.Taxable = oBillingContract.Taxable;
                    oDistGroup.LocationID = _lngLocationID;
                    oDistGroup.Address = ShipToAddress;
                    oDistGroup.City = ShipToCity;
                    oDistGroup.State = ShipToState;
                    oDistGroup.Zip = ShipToZip;
                    oDistGroup.County = "";
                    oDistGroup.Country = ShipToCountry;
                    oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enContractAdjBaseAmount;
                    oDistGroup.Amount = oBillingContract.ContractAdjBaseAmount;
                    oBillingContract.BaseAdjDistributionGroups.Add(oDistGroup);
                }

                // For accrual contracts with earned base, a pair of groups is added that cancels
                // out. Earned 300 with earned discount 30 gives -300/-30 on the billable side and
                // +300/+30 on the revenue side.
                if (oBillingContract.BaseEarnedAmount != 0 && oBillingContract.Accrual)
                {
                    oDistGroup = new CoSCBillingDistributionGroup();
                    oDistGroup.BranchID = oBillingContract.BranchID;
                    oDistGroup.DivisionID = oBillingContract.DivisionID;
                    oDistGroup.BalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
                    oDistGroup.BaseDistributionCodeID = oBillingContract.BaseDistCodeID;
                    oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enBaseEarnedBillable;
                    oDistGroup.Amount = -oBillingContract.BaseEarnedAmount;
                    oDistGroup.DiscAmount = -oBillingContract.DiscountEarnedAmount;
                    oDistGroup.Accrual = true;
                    //For securing straight accounting, reversed the earned amount from the accrual distribution to a pseudo AR accrual distribution in base
                    oBillingContract.BaseDistributionGroups.Add(oDistGroup);

                    oDistGroup = new CoSCBillingDistributionGroup();
                    oDistGroup.BranchID = oBillingContract.BranchID;
                    oDistGroup.DivisionID = oBillingContract.DivisionID;
                    oDistGroup.BalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
                    oDistGroup.BaseDistributionCodeID = oBillingContract.BaseDistCodeID;
                    oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enBaseEarnedRevenue;
                    oDistGroup.Amount = oBillingContract.BaseEarnedAmount;
                    oDistGroup.DiscAmount = oBillingContract.DiscountEarnedAmount;
                    oDistGroup.Accrual = false;
                    oBillingContract.BaseDistributionGroups.Add(oDistGroup);
                }
                #endregion
            }

            // A single contract-level lease group is built only when individual lease amounts are
            // not summed and the type is not 5.
            if (oBillingContract.LeaseAmount != 0 && oBillingContract.LeaseSumIndividualAmounts == false && oBillingContract.ExtendedTypeID != 5)
            {
                oDistGroup = new CoSCBillingDistributionGroup();
                oDistGroup.BranchID = oBillingContract.BranchID;
                oDistGroup.DivisionID = oBillingContract.LeaseDivisionID;
                oDistGroup.BalanceSheetGroupID = oBillingContract.LeaseBalanceSheetGroupID;
                oDistGroup.TaxCodeID = oBillingContract.TaxCodeID;
                oDistGroup.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
                oDistGroup.Taxable = oBillingContract.Taxable;
                oDistGroup.LocationID = _lngLocationID;
                oDistGroup.Address = ShipToAddress;
                oDistGroup.City = ShipToCity;
                oDistGroup.State = ShipToState;
                oDistGroup.Zip = ShipToZip;
                oDistGroup.County = "";
                oDistGroup.Country = ShipToCountry;
                oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enContract;
                oDistGroup.Amount = oBillingContract.LeaseAmount;
                oBillingContract.LeaseDistributionGroups.Add(oDistGroup);
            }

            #endregion

            #region METER GROUP BASE DISTRIBUTIONS
            int iBranchID = Basic.IDNull;
            int iDivisionID = Basic.IDNull;
            bool bAccrual = false;

            // Meter groups that bill a base amount spread it by meter and base cycle into
            // meter-level base groups.
            for (int mg = 0; mg < oBillingContract.MeterGroups.Count; mg++)
            {
                oMeterGroup = oBillingContract.MeterGroups[mg];
                oDistGroup = null;

                //If the meter group should charge the base.
                if (oMeterGroup.BillMeterGroupBaseAmount)
                {
                    for (int m = 0; m < oMeterGroup.Meters.Count; m++)
                    {
                        CoSCBillingMeter oMeter = oMeterGroup.Meters[m];

                        iTaxCodeID = (oBillingContract.UseIndividualTaxCodes == true && oMeter.BillingEquipment.TaxCodeID != Basic.IDNull ? oMeter.BillingEquipment.TaxCodeID : oBillingContract.TaxCodeID);


                        // If Individual Taxing is on, Individual Tax is on and this equipment has a Location, then use Address of Location instead of default Billing.
                        if (oBillingContract.UseIndividualTaxCodes || TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI).Properties.GetBoolValue("Enabled") == false)
                        {
                            if (oMeter.BillingEquipment.LocationID != Basic.IDNull)
                            {
                                iLocationID = oMeter.BillingEquipment.LocationID;
                                Address = oMeter.BillingEquipment.Address;
                                City = oMeter.BillingEquipment.City;
                                State = oMeter.BillingEquipment.State;
                                Zip = oMeter.BillingEquipment.Zip;
                                County = "";
                                Country = oMeter.BillingEquipment.Country;
                            }
                            else
                            { //Go Get Default Billing Address, because Machine could have a Location with no data.
                                iLocationID = oQb.CustomerID;
                                Address = oQb.ShipToAddress;
                                City = oQb.ShipToCity;
                                State = oQb.ShipToState;
                                Zip = oQb.ShipToZip;
                                County = "";
                                Country = oQb.ShipToCountry;
                            }
                        }
                        else
                        {//Go Get Default Billing Address, because we aren't using Individual Tax and we can keep them at the same Distribution because they will all be taxed the same.
                            iLocationID = oQb.CustomerID;
                            Address = oQb.ShipToAddress;
                            City = oQb.ShipToCity;
                            State = oQb.ShipToState;
                            Zip = oQb.ShipToZip;
                            County = "";
                            Country = oQb.ShipToCountry;
                        }

                        iTaxExemptCodeID = oMeter.BillingEquipment.TaxExemptCodeID;
                        bTaxable = oMeter.BillingEquipment.Taxable;


                        // Branch and division come from the meter's equipment.
                        iBranchID = oMeter.BillingEquipment.BranchID;
                        iDivisionID = oMeter.BillingEquipment.DivisionID;

                        for (int metcc = 0; metcc < oMeter.BaseCycleCharges.Count; metcc++)
                        {
                            CoSCBillingMeterBaseCycleCharge oMeterBaseCC = oMeter.BaseCycleCharges[metcc];

                            // Accrual comes from the cycle charge, so accrual and non-accrual
                            // cycles of the same meter go to different groups.
                            bAccrual = oMeterBaseCC.Accrual;

                            #region populate base charges distribution

                            oDistGroup = null;

                            for (int d = 0; d < oBillingContract.BaseDistributionGroups.Count; d++)
                            {
                                oExistingDistGroup = oBillingContract.BaseDistributionGroups[d];
                                // Meter-level groups also match on accrual and billing meter group
                                // ID, so each meter group keeps its own groups.
                                if (oExistingDistGroup.BaseLevel == (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enMeter
                                    && oExistingDistGroup.Accrual == bAccrual
                                    && oExistingDistGroup.BaseLevelRecordID == oMeterGroup.BillingMeterGroupID
                                    && oMeterGroup.BaseDistID == oExistingDistGroup.BaseDistributionCodeID
                                    && iBranchID == oExistingDistGroup.BranchID
                                    && iDivisionID == oExistingDistGroup.DivisionID
                                    && iTaxCodeID == oExistingDistGroup.TaxCodeID
                                    && iLocationID == oExistingDistGroup.LocationID
                                    && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                                    && bTaxable == oExistingDistGroup.Taxable)
                                {
                                    oDistGroup = oExistingDistGroup;
                                    break;
                                }
                            }

                            if (oDistGroup == null)
                            {
                                oDistGroup = new CoSCBillingDistributionGroup();
                                oDistGroup.BranchID = iBranchID;
                                oDistGroup.DivisionID = iDivisionID;
                                oDistGroup.BalanceSheetGroupID = oMeter.BillingEquipment.BalanceSheetGroupID;
                                oDistGroup.BaseDistributionCodeID = oMeterGroup.BaseDistID;
                                oDistGroup.TaxCodeID = iTaxCodeID;
                                oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                                oDistGroup.Taxable = bTaxable;
                                oDistGroup.LocationID = iLocationID;
                                oDistGroup.Address = Address;
                                oDistGroup.City = City;
                                oDistGroup.State = State;
                                oDistGroup.Zip = Zip;
                                oDistGroup.County = County;
                                oDistGroup.Country = Country;
                                oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enMeter;
                                oDistGroup.BaseLevelRecordID = oMeterGroup.BillingMeterGroupID;
                                oDistGroup.Accrual = bAccrual;
                                oBillingContract.BaseDistributionGroups.Add(oDistGroup);
                            }
                            // Each cycle's distributed base amount adds to its group.
                            oDistGroup.Amount += oMeterBaseCC.DistBaseAmount;  //This can be a positive or negative number

                            #endregion

                            oMeterBaseCC = null;
                        } //end meter base cycles 

                    } // end meters
                }
            }
            // distribute base adjustments
            for (int bad = 0; bad < oBillingContract.BaseAdjDistributionGroups.Count; bad++)
            {
                // Each adjustment group becomes exactly one distribution, posted to the contract's
                // adjustment GL and department with a distribution factor of 1 and no distribution
                // code.
                oDistGroup = oBillingContract.BaseAdjDistributionGroups[bad];
                CoSCBillingDistribution oBaseDist = new CoSCBillingDistribution();

                oBaseDist.GLID = oBillingContract.ContractAdjBaseGLID;
                oBaseDist.DeptID = oBillingContract.ContractAdjBaseDeptID;
                oBaseDist.BillingGLID = oBillingContract.ContractAdjBaseGLID;
                oBaseDist.BillingDeptID = oBillingContract.ContractAdjBaseDeptID;
                oBaseDist.AccrualGLID = Basic.IDNull;
                oBaseDist.AccrualDeptID = Basic.IDNull;
                oBaseDist.Distribution = 1;
                oBaseDist.DiscGLID = Basic.IDNull;
                oBaseDist.DistCodeID = Basic.IDNull;
                oBaseDist.BaseLevel = oDistGroup.BaseLevel;
                oBaseDist.TaxCodeID = oDistGroup.TaxCodeID;
                oBaseDist.TaxExemptCodeID = oDistGroup.TaxExemptCodeID;
                oBaseDist.Taxable = oDistGroup.Taxable;
                oBaseDist.LocationID = oDistGroup.LocationID;
                oBaseDist.Address = oDistGroup.Address;
                oBaseDist.City = oDistGroup.City;
                oBaseDist.State = oDistGroup.State;
                oBaseDist.Zip = oDistGroup.Zip;
                oBaseDist.County = oDistGroup.County;
                oBaseDist.Country = oDistGroup.Country;
                oBaseDist.TaxFlagID = oBillingContract.ContractAdjBaseTaxFlagID;
                oBaseDist.TaxFlag = oBillingContract.ContractAdjBaseTaxFlag;
                oBaseDist.BranchID = oDistGroup.BranchID;
                oBaseDist.DivisionID = oDistGroup.DivisionID;
                oBaseDist.BalanceSheetGroupID = oDistGroup.BalanceSheetGroupID;
                oBaseDist.Amount = oDistGroup.Amount;
                oBillingContract.BaseDistributions.Add(oBaseDist);

                // Adjustments add their full amount to the total.
                oBillingContract.TotalOfAllDistributions += oBaseDist.Amount;

                oBaseDist = null;
                oDistGroup = null;
            }

            //Distribute Lease, if this isn't the interim billing method above, where it has already been distributed.
            if (oBillingContract.ExtendedTypeID != 5)
            {
                // For types other than 5, each lease group becomes one distribution posted to the
                // contract's lease GL, and its amount is added to the total right away.
                for (int blease = 0; blease < oBillingContract.LeaseDistributionGroups.Count; blease++)
                {
                    oDistGroup = oBillingContract.LeaseDistributionGroups[blease];
                    CoSCBillingDistribution oLeaseDist = new CoSCBillingDistribution();

                    oLeaseDist.GLID = oBillingContract.LeaseGLID;
                    oLeaseDist.DeptID = oBillingContract.LeaseDeptID;
                    oLeaseDist.BillingGLID = oBillingContract.LeaseGLID;
                    oLeaseDist.BillingDeptID = oBillingContract.LeaseDeptID;
                    oLeaseDist.AccrualGLID = Basic.IDNull;
                    oLeaseDist.AccrualDeptID = Basic.IDNull;
                    oLeaseDist.Distribution = 1;
                    oLeaseDist.DiscGLID = Basic.IDNull;
                    oLeaseDist.DistCodeID = Basic.IDNull;
                    oLeaseDist.BaseLevel = oDistGroup.BaseLevel;
                    oLeaseDist.TaxCodeID = oDistGroup.TaxCodeID;
                    oLeaseDist.TaxExemptCodeID = oDistGroup.TaxExemptCodeID;
                    oLeaseDist.Taxable = oDistGroup.Taxable;
                    oLeaseDist.LocationID = oDistGroup.LocationID;
                    oLeaseDist.Address = oDistGroup.Address;
                    oLeaseDist.City = oDistGroup.City;
                    oLeaseDist.State = oDistGroup.State;
                    oLeaseDist.Zip = oDistGroup.Zip;
                    oLeaseDist.County = oDistGroup.County;
                    oLeaseDist.Country = oDistGroup.Country;
                    oLeaseDist.TaxFlagID = oBillingContract.LeaseTaxFlagID;
                    oLeaseDist.TaxFlag = oBillingContract.LeaseTaxFlag;
                    oLeaseDist.BranchID = oDistGroup.BranchID;
                    oLeaseDist.DivisionID = oDistGroup.DivisionID;
                    oLeaseDist.BalanceSheetGroupID = oDistGroup.BalanceSheetGroupID;
                    oLeaseDist.Amount = oDistGroup.Amount;
                    // The detail type is copied for consistency. On this path it keeps the group's
                    // default.
                    oLeaseDist.DistCodeDetailTypeID = oDistGroup.DistCodeDetailTypeID; //only applied in the interim method
                    oBillingContract.LeaseDistributions.Add(oLeaseDist);

                    oBillingContract.TotalOfAllDistributions += oLeaseDist.Amount;

                    oLeaseDist = null;
                    oDistGroup = null;
                }
            }
            #endregion
        }

        /// <summary>
        /// Populates distributions for the contract overage
        /// </summary>
        /// <param name="oBillingContract"></param>
        public void PopulateDistributionsForOverages(CoSCBillingContract oBillingContract, CoSCQBilling oQB)
        {

            CoSCBillingMeterGroup oMeterGroup = null;
            currency cTotalAmount = 0;
            CoSCBillingDistributionGroup oDistGroup = null;
            CoSCBillingDistributionGroup oExistingDistGroup = null;
            int iTaxCodeID = Basic.IDNull;
            int iTaxExemptCodeID = Basic.IDNull;
            string Address = string.Empty;
            string City = string.Empty;
            string State = string.Empty;
            string Zip = string.Empty;
            string County = string.Empty;
            string Country = string.Empty;
            int iLocationID = Basic.IDNull;

            #region OVERAGE DISTRIBUTIONS
            // Every meter of every group is visited, whether or not the group bills a base amount.
            for (int mg = 0; mg < oBillingContract.MeterGroups.Count; mg++)
            {
                oMeterGroup = oBillingContract.MeterGroups[mg];
                oDistGroup = null;

                for (int m = 0; m < oMeterGroup.Meters.Count; m++)
                {
                    CoSCBillingMeter oMeter = oMeterGroup.Meters[m];

                    // Tax code and location follow the same rules as the base distributions,
                    // driven by the contract's base individual-tax-code switch.
                    iTaxCodeID = (oBillingContract.UseIndividualTaxCodes == true && oMeter.BillingEquipment.TaxCodeID != Basic.IDNull ? oMeter.BillingEquipment.TaxCodeID : oBillingContract.TaxCodeID);

                    // If Individual Taxing is on, Individual Tax is on and this equipment has a Location, then use Address of Location instead of default Billing.
                    if (oBillingContract.UseIndividualTaxCodes || TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI).Properties.GetBoolValue("Enabled") == false)
                    {
                        if (oMeter.BillingEquipment.LocationID != Basic.IDNull)
                        {
                            iLocationID = oMeter.BillingEquipment.LocationID;
                            Address = oMeter.BillingEquipment.Address;
                            City = oMeter.BillingEquipment.City;
                            State = oMeter.BillingEquipment.State;
                            Zip = oMeter.BillingEquipment.Zip;
                            County = "";
                            Country = oMeter.BillingEquipment.Country;
                        }
                        else
                        { //Go Get Default Billing Address, because Machine could have a Location with no data.
                            iLocationID = oQB.CustomerID;
                            Address = oQB.ShipToAddress;
                            City = oQB.ShipToCity;
                            State = oQB.ShipToState;
                            Zip = oQB.ShipToZip;
                            County = "";
                            Country = oQB.ShipToCountry;
                        }
                    }
                    else
                    {//Go Get Default Billing Address, because we aren't using Individual Tax and we can keep them at the same Distribution because they will all be taxed the same.
                        iLocationID = oQB.CustomerID;
                        Address = oQB.ShipToAddress;
                        City = oQB.ShipToCity;
                        State = oQB.ShipToState;
                        Zip = oQB.ShipToZip;
                        County = "";
                        Country = oQB.ShipToCountry;
                    }

                    iTaxExemptCodeID = oMeter.BillingEquipment.TaxExemptCodeID;
                    bool bTaxable = oMeter.BillingEquipment.Taxable;
                    int iBranchID = oMeter.BillingEquipment.BranchID;
                    int iDivisionID = oMeter.BillingEquipment.DivisionID;

                    #region populate distribution

                    oDistGroup = null;

                    for (int d = 0; d < oBillingContract.OverageDistributionGroups.Count; d++)
                    {
                        oExistingDistGroup = oBillingContract.OverageDistributionGroups[d];

                        // Meter-level overage groups match on billing meter group, overage
                        // distribution code, branch, division, tax code, location, exempt code and
                        // taxable flag.
                        if (oExistingDistGroup.BaseLevel == (int)CoSCContractOverageDistributionGroup.enumBaseLevel.enMeter
                            && oExistingDistGroup.BaseLevelRecordID == oMeterGroup.BillingMeterGroupID
                            && oMeterGroup.OverageDistID == oExistingDistGroup.OverageDistributionCodeID
                            && iBranchID == oExistingDistGroup.BranchID
                            && iDivisionID == oExistingDistGroup.DivisionID
                            && iTaxCodeID == oExistingDistGroup.TaxCodeID
                            && iLocationID == oExistingDistGroup.LocationID
                            && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                            && bTaxable == oExistingDistGroup.Taxable)
                        {
                            oDistGroup = oExistingDistGroup;
                            break;
                        }
                    }

                    if (oDistGroup == null)
                    {
                        oDistGroup = new CoSCBillingDistributionGroup();
                        oDistGroup.BranchID = iBranchID;
                        oDistGroup.DivisionID = iDivisionID;
                        oDistGroup.BalanceSheetGroupID = oMeter.BillingEquipment.BalanceSheetGroupID;
                        oDistGroup.OverageDistributionCodeID = oMeterGroup.OverageDistID;
                        oDistGroup.TaxCodeID = iTaxCodeID;
                        oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                        oDistGroup.Taxable = bTaxable;
                        oDistGroup.LocationID = iLocationID;
                        oDistGroup.Address = Address;
                        oDistGroup.City = City;
                        oDistGroup.State = State;
                        oDistGroup.Zip = Zip;
                        oDistGroup.County = County;
                        oDistGroup.Country = Country;
                        oDistGroup.BaseLevel = (int)CoSCContractOverageDistributionGroup.enumBaseLevel.enMeter;
                        oDistGroup.BaseLevelRecordID = oMeterGroup.BillingMeterGroupID;
                        oBillingContract.OverageDistributionGroups.Add(oDistGroup);
                    }
                    // Both the overage amount and the billable copies accumulate per group.
                    oDistGroup.Amount += oMeter.DistOverageAmount;  //This can be a positive or negative number
                    oDistGroup.BillableCopies += oMeter.DistBillableCopies;
                    #endregion

                    // Overage adjustments get groups only when the meter has a non-zero
                    // distributed adjustment.
                    if (oMeter.DistContractAdjOverageAmount != 0)
                    {
                        #region populate contract overage adjustment distribution

                        oDistGroup = null;

                        for (int d = 0; d < oBillingContract.OverageAdjDistributionGroups.Count; d++)
                        {
                            oExistingDistGroup = oBillingContract.OverageAdjDistributionGroups[d];

                            if (oExistingDistGroup.BaseLevel == (int)CoSCContractOverageDistributionGroup.enumBaseLevel.enContractAdjOverageAmount
                                && oExistingDistGroup.BaseLevelRecordID == oMeterGroup.BillingMeterGroupID
                                && iBranchID == oExistingDistGroup.BranchID
                                && iDivisionID == oExistingDistGroup.DivisionID
                                && iTaxCodeID == oExistingDistGroup.TaxCodeID
                                && iLocationID == oExistingDistGroup.LocationID
                                && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                                && bTaxable == oExistingDistGroup.Taxable)
                            {
                                oDistGroup = oExistingDistGroup;
                                break;
                            }
                        }
                        if (oDistGroup == null)
                        {
                            oDistGroup = new CoSCBillingDistributionGroup();
                            oDistGroup.BranchID = iBranchID;
                            oDistGroup.DivisionID = iDivisionID;
                            oDistGroup.BalanceSheetGroupID = oMeter.BillingEquipment.BalanceSheetGroupID;
                            oDistGroup.TaxCodeID = iTaxCodeID;
                            oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                            oDistGroup.Taxable = bTaxable;
                            oDistGroup.LocationID = iLocationID;
                            oDistGroup.Address = Address;
                            oDistGroup.City = City;
                            oDistGroup.State = State;
                            oDistGroup.Zip = Zip;
                            oDistGroup.County = County;
                            oDistGroup.Country = Country;
                            oDistGroup.BaseLevel = (int)CoSCContractOverageDistributionGroup.enumBaseLevel.enContractAdjOverageAmount;
                            oDistGroup.BaseLevelRecordID = oMeterGroup.BillingMeterGroupID;
                            oBillingContract.OverageAdjDistributionGroups.Add(oDistGroup);
                        }
                        oDistGroup.Amount += oMeter.DistContractAdjOverageAmount;  //This can be a positive or negative number

                        #endregion
                    }

                    // For a final overage cycle with no base cycle billed, the meter's base amount
                    // is routed into a meter-level base group, since no base pass covers it.
                    if (oBillingContract.FinalOverageCycleWithNoStandardBaseCycle && oBillingContract.BillBaseCycles == false && oMeter.DistBaseAmount != 0)
                    {
                        #region populate base amount for final overage cycle.
                        oDistGroup = null;

                        for (int bd = 0; bd < oBillingContract.BaseDistributionGroups.Count; bd++)
                        {
                            oExistingDistGroup = oBillingContract.BaseDistributionGroups[bd];

                            if (oExistingDistGroup.BaseLevel == (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enMeter
                                && oExistingDistGroup.Accrual == oBillingContract.Accrual
                                && oExistingDistGroup.BaseLevelRecordID == oMeterGroup.BillingMeterGroupID
                                && oMeterGroup.BaseDistID == oExistingDistGroup.BaseDistributionCodeID
                                && iBranchID == oExistingDistGroup.BranchID
                                && iDivisionID == oExistingDistGroup.DivisionID
                                && iTaxCodeID == oExistingDistGroup.TaxCodeID
                                && iLocationID == oExistingDistGroup.LocationID
                                && iTaxExemptCodeID == oExistingDistGroup.TaxExemptCodeID
                                && bTaxable == oExistingDistGroup.Taxable)
                            {
                                oDistGroup = oExistingDistGroup;
                                break;
                            }
                        }

                        if (oDistGroup == null)
                        {
                            oDistGroup = new CoSCBillingDistributionGroup();
                            oDistGroup.BranchID = iBranchID;
                            oDistGroup.DivisionID = iDivisionID;
                            oDistGroup.BalanceSheetGroupID = oMeter.BillingEquipment.BalanceSheetGroupID;
                            oDistGroup.BaseDistributionCodeID = oMeterGroup.BaseDistID;
                            oDistGroup.TaxCodeID = iTaxCodeID;
                            oDistGroup.TaxExemptCodeID = iTaxExemptCodeID;
                            oDistGroup.Taxable = bTaxable;
                            oDistGroup.LocationID = iLocationID;
                            oDistGroup.Address = Address;
                            oDistGroup.City = City;
                            oDistGroup.State = State;
                            oDistGroup.Zip = Zip;
                            oDistGroup.County = County;
                            oDistGroup.Country = Country;
                            oDistGroup.BaseLevel = (int)CoSCContractBaseDistributionGroup.enumBaseLevel.enMeter;
                            oDistGroup.BaseLevelRecordID = oMeterGroup.BillingMeterGroupID;
                            // Groups created here drop zero-amount distributions during the
                            // combine step in PopulateDistributions.
                            oDistGroup.RemoveIfAmountIsZero = true;
                            oDistGroup.Accrual = oBillingContract.Accrual;
                            oBillingContract.BaseDistributionGroups.Add(oDistGroup);
                        }
                        oDistGroup.Amount += oMeter.DistBaseAmount;  //This can be a positive or negative number


                        oDistGroup = null;
                        #endregion
                    }

                }// end of meter loop
            }

            //Distribute overages
            for (int m = 0; m < oBillingContract.OverageDistributionGroups.Count; m++)
            {
                oDistGroup = oBillingContract.OverageDistributionGroups[m];

                // Same template reuse as base groups: the first group with a given overage code is
                // populated, and later groups with that code copy its distributions.
                if (oDistGroup.Distributions.Count == 0)
                {
                    oDistGroup.PopulateOverageDistributions(oBillingContract);

                    //Now go through other distribution groups and see if they want to use this one
                    for (int overageDistGroupCounter = m + 1; overageDistGroupCounter < oBillingContract.OverageDistributionGroups.Count; overageDistGroupCounter++)
                    {
                        if (oBillingContract.OverageDistributionGroups[overageDistGroupCounter].OverageDistributionCodeID == oDistGroup.OverageDistributionCodeID)
                        {
                            oBillingContract.OverageDistributionGroups[overageDistGroupCounter].PopulateOverageDistributions(oBillingContract, oDistGroup.Distributions);
                        }
                    }
                }
            }

            //Everything is populated, combine distributions
            for (int m = 0; m < oBillingContract.OverageDistributionGroups.Count; m++)
            {
                CoSCBillingDistributionGroup oOverageDistributionGroup = oBillingContract.OverageDistributionGroups[m];

                for (int d = 0; d < oOverageDistributionGroup.Distributions.Count; d++)
                {
                    CoSCBillingDistribution oOverageDist = new CoSCBillingDistribution();
                    CoSCBillingDistribution oDistHandle = oOverageDistributionGroup.Distributions[d];

                    // Overage distributions are copied without a zero-amount filter, and accrual
                    // and discount accounts are cleared.
                    oOverageDist.GLID = oDistHandle.GLID;
                    oOverageDist.DeptID = oDistHandle.DeptID;
                    oOverageDist.BillingGLID = oDistHandle.BillingGLID;
                    oOverageDist.BillingDeptID = oDistHandle.BillingDeptID;
                    oOverageDist.AccrualGLID = Basic.IDNull;
                    oOverageDist.AccrualDeptID = Basic.IDNull;
                    oOverageDist.Distribution = oDistHandle.Distribution;
                    oOverageDist.DistributionMethodID = oDistHandle.DistributionMethodID;
                    oOverageDist.DiscGLID = Basic.IDNull;
                    oOverageDist.DistCodeID = oDistHandle.DistCodeID;
                    oOverageDist.BaseLevel = oDistHandle.BaseLevel;
                    // The record ID comes from the group, so each distribution points at its
                    // billing meter group.
                    oOverageDist.BaseLevelRecordID = oOverageDistributionGroup.BaseLevelRecordID;
                    oOverageDist.TaxCodeID = oDistHandle.TaxCodeID;
                    oOverageDist.TaxExemptCodeID = oDistHandle.TaxExemptCodeID;
                    oOverageDist.Taxable = oDistHandle.Taxable;
                    oOverageDist.LocationID = oDistHandle.LocationID;
                    oOverageDist.Address = oDistHandle.Address;
                    oOverageDist.City = oDistHandle.City;
                    oOverageDist.State = oDistHandle.State;
                    oOverageDist.Zip = oDistHandle.Zip;
                    oOverageDist.County = oDistHandle.County;
                    oOverageDist.Country = oDistHandle.Country;
                    oOverageDist.TaxFlagID = oDistHandle.TaxFlagID;
                    oOverageDist.TaxFlag = oDistHandle.TaxFlag;
                    oOverageDist.BranchID = oDistHandle.BranchID;
                    oOverageDist.DivisionID = oDistHandle.DivisionID;
                    oOverageDist.BalanceSheetGroupID = oDistHandle.BalanceSheetGroupID;
                    oOverageDist.Amount = oDistHandle.Amount;
                    oBillingContract.OverageDistributions.Add(oOverageDist);

                    oBillingContract.TotalOfAllDistributions += oOverageDist.Amount;

                    oOverageDist = null;
                    oDistHandle = null;
                }
            }

            //distribute overage adjustments
            for (int oad = 0; oad < oBillingContract.OverageAdjDistributionGroups.Count; oad++)
            {
                CoSCBillingDistributionGroup oOverageDistributionGroup = oBillingContract.OverageAdjDistributionGroups[oad];

                CoSCBillingDistribution oOverageDist = new CoSCBillingDistribution();

                // Each overage adjustment group becomes one distribution posted to the contract's
                // overage adjustment GL and department.
                oOverageDist.GLID = oBillingContract.ContractAdjOverageGLID;
                oOverageDist.DeptID = oBillingContract.ContractAdjOverageDeptID;
                oOverageDist.BillingGLID = oBillingContract.ContractAdjOverageGLID;
                oOverageDist.BillingDeptID = oBillingContract.ContractAdjOverageDeptID;
                oOverageDist.AccrualGLID = Basic.IDNull;
                oOverageDist.AccrualDeptID = Basic.IDNull;
                oOverageDist.Distribution = 1;
                oOverageDist.DiscGLID = Basic.IDNull;
                oOverageDist.DistCodeID = Basic.IDNull;
                oOverageDist.BaseLevel = oOverageDistributionGroup.BaseLevel;
                oOverageDist.BaseLevelRecordID = oOverageDistributionGroup.BaseLevelRecordID;
                oOverageDist.TaxCodeID = oOverageDistributionGroup.TaxCodeID;
                oOverageDist.TaxExemptCodeID = oOverageDistributionGroup.TaxExemptCodeID;
                oOverageDist.Taxable = oOverageDistributionGroup.Taxable;
                oOverageDist.LocationID = oOverageDistributionGroup.LocationID;
                oOverageDist.Address = oOverageDistributionGroup.Address;
                oOverageDist.City = oOverageDistributionGroup.City;
                oOverageDist.State = oOverageDistributionGroup.State;
                oOverageDist.Zip = oOverageDistributionGroup.Zip;
                oOverageDist.County = oOverageDistributionGroup.County;
                oOverageDist.Country = oOverageDistributionGroup.Country;
                oOverageDist.TaxFlagID = oBillingContract.ContractAdjOverageTaxFlagID;
                oOverageDist.TaxFlag = oBillingContract.ContractAdjOverageTaxFlag;
                oOverageDist.BranchID = oOverageDistributionGroup.BranchID;
                oOverageDist.DivisionID = oOverageDistributionGroup.DivisionID;
                oOverageDist.BalanceSheetGroupID = oOverageDistributionGroup.BalanceSheetGroupID;
                oOverageDist.Amount = oOverageDistributionGroup.Amount;
                oBillingContract.OverageDistributions.Add(oOverageDist);

                oBillingContract.TotalOfAllDistributions += oOverageDist.Amount;

                oOverageDist = null;
                oOverageDistributionGroup = null;
            }
            #endregion
        }

        /// <summary>
        /// Returns the shared tax state list, creating an empty one on first call. Filled entries
        /// exist only after GetTaxCodeIDString has run.
        /// </summary>
        public List<TaxStateHolder> GetTaxStates()
        {

            if (_colTaxStateHolders == null)
            {
                _colTaxStateHolders = new List<TaxStateHolder>();
            }
            return _colTaxStateHolders;
        }

        /// <summary>
        /// Converts the comma-separated codes from GetTaxCodeIDString into integers, so it has the
        /// same side effects on Taxable and the tax state list.
        /// </summary>
        public int[] GetTaxCodeIDArray()
        {
            return DG.Utils.Conversion.General.ConvertCommaSepStringToIntArray(GetTaxCodeIDString());
        }

        public string GetTaxCodeIDString()
        {
            // Rebuilt on every call, so repeated calls do not pile up duplicate entries.
            _colTaxStateHolders = new List<TaxStateHolder>();

            List<int> aTaxCodeIDArray = new List<int>();

            int iTaxCode = 0;

            // Taxable is reset and then set true if any contract is taxable, which replaces the
            // value read on load.
            Taxable = false;

            for (int c = 0; c < Contracts.Count; c++)
            {
                _colTaxStateHolders.Add(new TaxStateHolder(Contracts[c].TaxCodeID, Contracts[c].TaxExemptCodeID, Contracts[c].Taxable));

                iTaxCode = Contracts[c].TaxCodeID;

                // Only positive codes are collected, each once, in first-seen order.
                if ((iTaxCode > 0) && (!(aTaxCodeIDArray.Contains(iTaxCode))))
                {
                    aTaxCodeIDArray.Add(iTaxCode);
                }

                if (Contracts[c].Taxable && !Taxable)
                {
                    Taxable = true;
                }

                for (int bd = 0; bd < Contracts[c].BaseDistributions.Count; bd++)
                {
                    _colTaxStateHolders.Add(new TaxStateHolder(Contracts[c].BaseDistributions[bd].TaxCodeID, Contracts[c].BaseDistributions[bd].TaxExemptCodeID, Contracts[c].BaseDistributions[bd].Taxable));

                    iTaxCode = Contracts[c].BaseDistributions[bd].TaxCodeID;

                    if ((iTaxCode > 0) && (!(aTaxCodeIDArray.Contains(iTaxCode))))
                    {
                        aTaxCodeIDArray.Add(iTaxCode);
                    }

                    // The taxable test uses the contract's flag, not the distribution's, in this
                    // and the following loops.
                    if (Contracts[c].Taxable && !Taxable)
                    {
                        Taxable = true;
                    }
                }

                for (int ld = 0; ld < Contracts[c].LeaseDistributions.Count; ld++)
                {
                    _colTaxStateHolders.Add(new TaxStateHolder(Contracts[c].LeaseDistributions[ld].TaxCodeID, Contracts[c].LeaseDistributions[ld].TaxExemptCodeID, Contracts[c].LeaseDistributions[ld].Taxable));

                    iTaxCode = Contracts[c].LeaseDistributions[ld].TaxCodeID;

                    if ((iTaxCode > 0) && (!(aTaxCodeIDArray.Contains(iTaxCode))))
                    {
                        aTaxCodeIDArray.Add(iTaxCode);
                    }

                    if (Contracts[c].Taxable && !Taxable)
                    {
                        Taxable = true;
                    }
                }

                for (int od = 0; od < Contracts[c].OverageDistributions.Count; od++)
                {
                    _colTaxStateHolders.Add(new TaxStateHolder(Contracts[c].OverageDistributions[od].TaxCodeID, Contracts[c].OverageDistributions[od].TaxExemptCodeID, Contracts[c].OverageDistributions[od].Taxable));

                    iTaxCode = Contracts[c].OverageDistributions[od].TaxCodeID;

                    if ((iTaxCode > 0) && (!(aTaxCodeIDArray.Contains(iTaxCode))))
                    {
                        aTaxCodeIDArray.Add(iTaxCode);
                    }

                    if (Contracts[c].Taxable && !Taxable)
                    {
                        Taxable = true;
                    }
                }

                for (int m = 0; m < Contracts[c].MiscCharges.Count; m++)
                {
                    _colTaxStateHolders.Add(new TaxStateHolder(Contracts[c].MiscCharges[m].TaxCodeID, Contracts[c].MiscCharges[m].TaxExemptCodeID, Contracts[c].MiscCharges[m].Taxable));

                    iTaxCode = Contracts[c].MiscCharges[m].TaxCodeID;

                    if ((iTaxCode > 0) && (!(aTaxCodeIDArray.Contains(iTaxCode))))
                    {
                        aTaxCodeIDArray.Add(iTaxCode);
                    }

                    if (Contracts[c].Taxable && !Taxable)
                    {
                        Taxable = true;
                    }
                }

                // Equipment contributes only through its misc charges; equipment-level tax codes
                // are not scanned here.
                for (int e = 0; e < Contracts[c].Equipments.Count; e++)
                {
                    for (int m = 0; m < Contracts[c].Equipments[e].MiscCharges.Count; m++)
                    {
                        _colTaxStateHolders.Add(new TaxStateHolder(Contracts[c].Equipments[e].MiscCharges[m].TaxCodeID, Contracts[c].Equipments[e].MiscCharges[m].TaxExemptCodeID, Contracts[c].Equipments[e].MiscCharges[m].Taxable));

                        iTaxCode = Contracts[c].Equipments[e].MiscCharges[m].TaxCodeID;

                        if ((iTaxCode > 0) && (!(aTaxCodeIDArray.Contains(iTaxCode))))
                        {
                            aTaxCodeIDArray.Add(iTaxCode);
                        }

                        if (Contracts[c].Taxable && !Taxable)
                        {
                            Taxable = true;
                        }
                    }
                }
            }

            // A contract code 4, base distributions with 4 and 7, and a misc charge with 0 give
            // "4,7". The state list still holds all four entries.
            return string.Join(",", aTaxCodeIDArray);
        }

        /// <summary>
        /// Calls Tax Class/Engine to calculate all the taxes for this invoice.
        /// </summary>
        public void CalculateTax()
        {
            // Tax details come from the codes found in the distributions, so distributions must be
            // populated before this runs.
            TaxDetails = ShLists.Sh_GetTaxDetailsForMultipleTaxCodes(GetTaxCodeIDString());
            Tax = TaxEngine.CalcTax(this);

            // Total becomes the contracts' distribution total plus tax, replacing any earlier
            // value.
            Total = Contracts.TotalDistributions() + Tax;
        }


        /// <summary>
        /// Looks up the contract number and overage range of one billing meter and reports whether
        /// a row was found. The ref values change only on success.
        /// </summary>
        public bool GetQBillingMeterInfo(int lQBillingMeterID, ref string strContractNumber, ref DateTime dOverageFromDate, ref DateTime dOverageToDate)
        {
            bool blnRetVal = false;

            Results oRs = null;
            string sSQL = string.Empty;

            sSQL = @"SELECT c.ContractNumber, bm.OverageFromDate, bm.OverageToDate FROM SCQBillingContracts bc ";
            sSQL += " INNER JOIN SCContracts c ON c.ContractID = bc.ContractID ";
            sSQL += " INNER JOIN SCQBillingEquipments be ON bc.BillingID = be.BillingID AND be.ContractDetailID = bc.ContractDetailID ";
            sSQL += " INNER JOIN SCQBillingMeters bm ON bm.BillingEquipmentID = be.BillingEquipmentID ";
            // Only contracts with both overage dates set qualify, so a meter of a contract without
            // an overage range returns false.
            sSQL += " WHERE bc.OverageFromDate IS NOT NULL AND bc.OverageToDate IS NOT NULL AND bm.BillingMeterID =" + lQBillingMeterID.ToString();

            if (Connection.GetResults(sSQL, out oRs))
            {
                // Values come from the current row of the results, the first row returned.
                strContractNumber = oRs.FieldValueString("ContractNumber");
                dOverageFromDate = oRs.NZFieldValueDateTime("OverageFromDate");
                dOverageToDate = oRs.NZFieldValueDateTime("OverageToDate");
                blnRetVal = true;
            }
            else
            {
                blnRetVal = false;
            }

            // Results are closed on both the found and not-found paths.
            DG.DB.Connection.CloseResults(oRs);
            return blnRetVal;
        }

        public void CalculateMinimumBillingAmount()
        {
            // Runs the standard steps by passing the two methods as delegates to the shared
            // driver.
            CalculateOverageMinimumBillingAmountAndPopulateDistributions(DistributeMinimumBillingAmount, PopulateDistributionsForMinimumBilling);
        }

        /// <summary>
        /// Taking the steps as delegates lets callers substitute their own distribution steps while
        /// keeping the order of amount, distribution and population.
        /// </summary>
        internal void CalculateOverageMinimumBillingAmountAndPopulateDistributions(Action<CoSCBillingContract> fnDistributeMinimumBillingAmount, Action<CoSCBillingContract> fnPopulateDistributionsForMinimumBilling)
        {
            foreach (CoSCBillingContract bc in this.Contracts)
            {
                // Each contract's billed minimum is added to Total before that contract's
                // distribution steps run.
                this.Total += this.CalculateOverageMinimumBillingAmountAndPopulateDistributions(bc);
                fnDistributeMinimumBillingAmount(bc);
                fnPopulateDistributionsForMinimumBilling(bc);
            }
        }

        private currency CalculateOverageMinimumBillingAmountAndPopulateDistributions(CoSCBillingContract bc)
        {
            currency total = 0;

            // A missing contract, a missing minimum or an empty detail list contributes zero.
            if (bc is null)
            {
                return 0;
            }

            if (bc.ContractOverageMinimums is null)
            {
                return 0;
            }

            if (bc.ContractOverageMinimums.OverageMinimumBillingDetails.Count == 0)
            {
                return 0;
            }

            foreach (var details in bc.ContractOverageMinimums.OverageMinimumBillingDetails)
            {
                // Collects the meter group IDs of this detail.
                List<int> oContractOverageMinimumMeterGroupIds = details.OverageMinimumBillingMeterGroups.Where(y => y.DetailID == details.DetailID).Select(s => s.MeterGroupID).ToList();
                // Sums the overage of the contract's meter groups that apply to minimum billing
                // and belong to this detail.
                currency totalOverageAmounts = (currency)bc.MeterGroups.Where(x => x.ApplyToMinimumBilling && oContractOverageMinimumMeterGroupIds.Contains((int)x.ContractMeterGroupID)).Sum(x => (double)x.OverageAmount);

                // Nothing is billed when overage already exceeds the minimum or overage cycles are
                // not billed.
                if ((double)details.Amount < (double)totalOverageAmounts || bc.BillOverageCycles == false)
                {
                    details.AmountToBill = 0;
                }
                else
                {
                    // The shortfall is billed. A minimum of 100 against overage of 60 bills 40;
                    // overage of exactly 100 bills 0.
                    details.AmountToBill = details.Amount - totalOverageAmounts;
                    bc.TotalOfAllDistributions += details.AmountToBill;
                    total += details.AmountToBill;
                }
            }

            return total;
        }

        internal void DistributeMinimumBillingAmount(CoSCBillingContract bc)
        {
            if (bc?.ContractOverageMinimums is null)
            {
                return;
            }

            if (bc.ContractOverageMinimums.OverageMinimumBillingDetails.Count == 0)
            {
                return;
            }

            // Nothing is distributed when no detail of the contract has an amount to bill.
            if (bc.ContractOverageMinimums.OverageMinimumBillingDetails.Sum(x => (double)x.AmountToBill) <= 0) //If no minimum fee in this contract, return
            {
                return;
            }

            var oContractOverageMinimums = bc.ContractOverageMinimums;

            foreach (var oContractOverageMinimumDetails in oContractOverageMinimums.OverageMinimumBillingDetails)
            {
                List<int> oContractOverageMinimumMeterGroupIds = oContractOverageMinimumDetails.OverageMinimumBillingMeterGroups.Where(y => y.DetailID == oContractOverageMinimumDetails.DetailID).Select(s => s.MeterGroupID).ToList();

                // Details whose amount to bill is zero still run the split below, producing
                // zero-amount groups.
                currency minimumOverageAmount = oContractOverageMinimumDetails.AmountToBill;
                currency totalOverageAmount = (currency)bc.MeterGroups.Where(x => x.ApplyToMinimumBilling && oContractOverageMinimumMeterGroupIds.Contains((int)x.ContractMeterGroupID)).Sum(x => (double)x.OverageAmount);
                currency DistributedMinimumAmount = 0;
                currency totalDistributedMinimumAmount = 0;

                int oMinimumMeterGroupsCounts = oContractOverageMinimumMeterGroupIds.Count;

                // Creates the distribution groups for this detail and returns the running total
                // through the ref argument.
                CalculateDistributedAmount(bc, oContractOverageMinimumDetails, minimumOverageAmount, totalOverageAmount, ref DistributedMinimumAmount, ref totalDistributedMinimumAmount, oMinimumMeterGroupsCounts);

                if (minimumOverageAmount != totalDistributedMinimumAmount)
                {
                    // A rounding leftover goes to the first group in the contract's whole list,
                    // which may belong to an earlier detail. Splitting 100 three ways gives 33.33
                    // each; the 0.01 left makes the first 33.34.
                    if (bc.OverageMinimuDistributionGroups.Any())
                    {
                        currency difference = (currency)Math.Round((double)(minimumOverageAmount - totalDistributedMinimumAmount), 2);
                        bc.OverageMinimuDistributionGroups.FirstOrDefault().Amount += difference;
                    }
                }
            }
        }

        internal void CalculateDistributedAmount(CoSCBillingContract bc, CoSCQBillingContractOverageMinimumDetails oContractOverageMinimumDetails, currency minimumOverageAmount, currency totalOverageAmount, ref currency distributedMinimumAmount, ref currency totalDistributedMinimumAmount, int totalMeterGroupsInMinimumBilling)
        {
            for (int i = 0; i < oContractOverageMinimumDetails.OverageMinimumBillingMeterGroups.Count; i++)
            {
                // Matches by contract meter group ID. Groups missing from the contract or not
                // flagged for minimum billing are skipped.
                CoSCBillingMeterGroup bcMeterGroup = bc.MeterGroups.FirstOrDefault(x => x.ContractMeterGroupID == oContractOverageMinimumDetails.OverageMinimumBillingMeterGroups[i].MeterGroupID);

                if (bcMeterGroup != null && bcMeterGroup.ApplyToMinimumBilling)
                {
                    if (totalOverageAmount == 0)
                    {
                        // With no overage, the minimum is split evenly by the count passed in,
                        // rounded to cents.
                        distributedMinimumAmount = (currency)Math.Round(((double)minimumOverageAmount / totalMeterGroupsInMinimumBilling), 2);
                        totalDistributedMinimumAmount = totalDistributedMinimumAmount + distributedMinimumAmount;
                    }
                    else
                    {
                        if ((double)bcMeterGroup.OverageAmount > 0)
                        {
                            // Otherwise each group gets its share of the overage. A minimum of 40
                            // with overages 30 and 10 gives 30 and 10; groups with no positive
                            // overage get nothing.
                            distributedMinimumAmount = (currency)Math.Round(((double)bcMeterGroup.OverageAmount / (double)totalOverageAmount) * (double)minimumOverageAmount, 2);
                            totalDistributedMinimumAmount = totalDistributedMinimumAmount + distributedMinimumAmount;
                        }
                        else
                            continue;
                    }

                    // The group takes the contract's branch, division and tax, plus the meter
                    // group's overage code and record ID.
                    CoSCBillingDistributionGroup bcOverageMinimumDistributionGroup = new CoSCBillingDistributionGroup();
                    bcOverageMinimumDistributionGroup.BranchID = bc.BranchID;
                    bcOverageMinimumDistributionGroup.DivisionID = bc.DivisionID;
                    bcOverageMinimumDistributionGroup.BalanceSheetGroupID = bc.BalanceSheetGroupID;
                    bcOverageMinimumDistributionGroup.OverageDistributionCodeID = bcMeterGroup.OverageDistID;
                    bcOverageMinimumDistributionGroup.TaxCodeID = bc.TaxCodeID;
                    bcOverageMinimumDistributionGroup.TaxExemptCodeID = bc.TaxExemptCodeID;
                    bcOverageMinimumDistributionGroup.Taxable = bc.Taxable;
                    bcOverageMinimumDistributionGroup.BaseLevel = (int)CoSCContractOverageDistributionGroup.enumBaseLevel.enMeter;
                    bcOverageMinimumDistributionGroup.BaseLevelRecordID = bcMeterGroup.BillingMeterGroupID;
                    bcOverageMinimumDistributionGroup.Amount = distributedMinimumAmount;
                    bc.OverageMinimuDistributionGroups.Add(bcOverageMinimumDistributionGroup);
                }
            }
        }

        private void PopulateDistributionsForMinimumBilling(CoSCBillingContract bc)
        {
            for (int i = 0; i < bc.OverageMinimuDistributionGroups.Count; i++)
            {
                CoSCBillingDistributionGroup oOverageDistributionGroup = bc.OverageMinimuDistributionGroups[i];
                // Each group's distributions are built without a template and appended directly to
                // the contract's overage distributions.
                oOverageDistributionGroup.PopulateOverageDistributions(bc);
                for (int d = 0; d < oOverageDistributionGroup.Distributions.Count; d++)
                {
                    CoSCBillingDistribution oOverageDist = oOverageDistributionGroup.Distributions[d];
                    // The list holds the group's own distribution objects. TotalOfAllDistributions
                    // is not raised here, because the amount step already added these amounts.
                    bc.OverageDistributions.Add(oOverageDist);
                }
            }
        }
    } // end class
} // end namespace
