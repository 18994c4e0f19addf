/*
 * Turns a queued service-contract billing into a posted A/R invoice and moves the billed contracts
 * forward. The method first checks that the current user owns the queued billing, unless the
 * billing comes from a proposal. It then builds a CoARInvoice from the queued header and from
 * per-branch/division/balance-sheet-group totals. Inside one transaction it advances billed-thru
 * and next-billing dates on each contract and overage meter group, and picks an invoice number
 * that ARInvoices does not already hold. It saves the invoice, runs the SC_PostQBillingToBilling
 * procedure, deletes the queued billing and may post a lease amortization. The transaction is
 * committed only at the end, and the finally block rolls it back whenever the begin flag is still
 * set.
 */
using System;
using System.Data;

//Database Library
using DG.DB;
using DG.DB.Utils;

//Environment
using DG.Environment;
using static DG.Environment.Common;

//Utilities
using DG.Utils;


namespace DG.EA.BL
{
    partial class SCBillings
    {

        #region private static int PostQBillingToBilling()

        /// <summary>
        /// Returns 0 when the queued billing has no SCQBillingContracts row or belongs to another
        /// user. Otherwise it returns the ID that Invoice.Save produced; a value at or below
        /// Basic.IDNull rolls the transaction back and is returned as is. dt becomes the invoice
        /// date and the contract activation date. The term discount date is kept only when
        /// dTermDiscountRate is non-zero. lNewStatusID above zero overrides the contract status,
        /// and bFromProposal skips the owner check and switches invoice numbering to the proposal
        /// rules.
        /// </summary>
        private static int PostQBillingToBilling(
            int lBillingID,
            DateTime dt,
            int lDatePeriod,
            int lperiod,
            Double dTermDiscountRate,
            DateTime dtTermDiscountDate,
            DateTime dtDueDate,
            string strBatch,
            bool bFirstTime,
            int lNewStatusID,
            bool bFromProposal
            )
        {
            // Stays 0 on the early exits; after a save it holds the new invoice ID and is the
            // method's return value.
            int iRetVal = 0;
            Boolean bUpdated = false;

            // Passed by ref to BeginTrans and CommitTrans; while it is still true, the finally
            // block rolls back, so any exception between begin and commit undoes every update.
            Boolean bBeginTrans = false;

            Results r = null;
            Command cmd = null;
            string strInvoiceNumber = string.Empty;
            string strProposalNumber = string.Empty;

            Boolean bExists = false;
            // Reused scratch value: first the month offset fed to AddMonthlyCycleCount, later the
            // invoice ID returned by Invoice.Save.
            int lTemp = 0;
            // Taken from the first contract row, and only when that row is not prorate-bill-now;
            // together with CustomerExtendedTypeID it decides whether amortization is posted after
            // the invoice is saved.
            int CustomerLeaseID = 0;
            int CustomerExtendedTypeID = 0;
            // After the contract loop these hold the last row's base period, or DateNull for
            // prorate rows; dtBFromDate also gates and dates the amortization posting.
            DateTime dtBFromDate = Basic.DateNull;
            DateTime dtBToDate = Basic.DateNull;
            DateTime dtOFromDate = Basic.DateNull;
            DateTime dtOToDate = Basic.DateNull;
            DateTime dtLast = Basic.DateNull;
            // Number of base cycles already billed, used as the cycle count when the next base
            // dates are projected.
            int cyclesBilled = 0;

            // Loaded per contract and cleared at the end of each row, so a base cycle can be
            // reused for overages only within the same row.
            CoSCBillingCycle BillingCycle = null;

            SQLStatement sqlStat = null;
            string strDescriptionPrefix = string.Empty;
            string tempOvgBilledThru = string.Empty;

            CoARInvoice Invoice = null;
            // Tax values from the queued header, handed unchanged to Invoice.Save; a non-empty
            // reference number also swaps in the temporary tax code ID.
            string strTaxTempTransRefNumber = null;
            string strTaxCompanyCode = null;
            currency cTaxAmount = 0;
            currency cTaxTax = 0;
            int lTaxTempTaxCodeID = Basic.IDNull;

            try
            {

                // Ownership check on the queued billing: the stored UpdatorID must match
                // AppUserName, compared case-insensitively, unless the billing comes from a
                // proposal.
                string result = String.Concat("SELECT UpdatorID FROM SCQBillingContracts WHERE BillingID = ", lBillingID.ToString());
                if (Connection.GetResults(result, out r))
                {
                    // Proposal postings skip the user match, so a proposal can be posted whoever
                    // queued it; a missing row still makes the method return 0.
                    if (bFromProposal == false)
                    {
                        string UpdatorID = r.FieldValueString("UpdatorID").Trim();
                        if (UpdatorID.ToLower() != AppUserName.ToLower())
                        {
                            Connection.CloseResults(r);

                            // Returns 0 before any transaction is begun, so nothing has been
                            // written yet.
                            return iRetVal;
                        }
                    }
                }
                else
                {
                    Connection.CloseResults(r);

                    return iRetVal;
                }
                Connection.CloseResults(r);

                SQLString sqlz = new SQLString();
                // First of two result sets read through GetNestedResults: the single header row of
                // the queued billing, which becomes the invoice header.
                sqlz.Append("\r\nSELECT b.CustomerID, b.BillToID, b.PONumber, b.TermID, b.SalesRepID, b.Description,\r\n    b.MailToAttn, b.MailToName, b.MailToAddress, b.MailToCity, b.MailToState, b.MailToZip, b.MailToCountry, \r\n    b.ShipToAttn, b.ShipToName, b.ShipToAddress, b.ShipToCity, b.ShipToState, b.ShipToZip, b.ShipToCountry, \r\n    b.TaxCodeID, b.Taxable, b.GLID,\tb.BranchID, b.ARBranchID, b.ChargeMethodID, b.ChargeAccountID, b.Total, b.Tax, \r\n    b.ReportDefinitionGroupID, b.SendMethodID, b.SendContactID, b.TaxTempTransRefNumber, b.TaxCompanyCode, b.TaxTotalAmount, b.TaxTotalTax, b.TaxTempTaxCodeID \r\nFROM SCQBillings b \r\nWHERE b.BillingID = [@BillingID]\r\n");

                // Set the Base/Misc Charges
                sqlz.Append(@"
DECLARE @Distributions TABLE (BranchID INT NOT NULL, DivisionID INT NOT NULL, BalanceSheetGroupID INT NOT NULL, Tax MONEY NOT NULL, Total MONEY NOT NULL )
                
INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, 0, SUM(Amount - ISNULL(DiscAmount,0))
FROM SCQBillingBases 
WHERE BillingID = [@BillingID] 
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, 0, SUM(Amount)
FROM SCQBillingLeases 
WHERE BillingID = [@BillingID] 
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, 0, SUM(Amount)
FROM SCQBillingOverages 
WHERE BillingID = [@BillingID] 
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, 0, SUM(Amount)
FROM SCQBillingContractMiscCharges 
WHERE BillingID = [@BillingID] 
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, 0, SUM(Amount)
FROM SCQBillingEquipmentMiscCharges 
WHERE BillingID = [@BillingID] 
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, SUM(Amount), SUM(Amount)
FROM SCQBillingTaxDetails 
WHERE BillingID = [@BillingID] 
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

INSERT INTO @Distributions(BranchID, DivisionID, BalanceSheetGroupID, Tax, Total)
SELECT BranchID, DivisionID, BalanceSheetGroupID, 0, SUM(Amount)
FROM SCQBillingContractOverageMinimumDistributions 
WHERE BillingID = [@BillingID]
GROUP BY BranchID, DivisionID, BalanceSheetGroupID

SELECT BranchID, DivisionID, BalanceSheetGroupID, SUM(Tax) [Tax], SUM(Total) [Total] FROM @Distributions GROUP BY BranchID, DivisionID, BalanceSheetGroupID
");

                // One parameter feeds every [@BillingID] placeholder in both the header query and
                // the distribution batch.
                sqlz.addInt("@BillingID", lBillingID);

                // If this query yields nothing, Invoice stays null and is first used when the
                // invoice number is assigned further down.
                if (Connection.GetNestedResults(sqlz.getSQLString(), out r))
                {
                    if (Invoice == null)
                    {
                        Invoice = new CoARInvoice();
                        // NZ readers are used for the tax fields so that missing values fall back
                        // to their defaults instead of failing the read.
                        strTaxTempTransRefNumber = r.NZFieldValueString("TaxTempTransRefNumber");
                        strTaxCompanyCode = r.NZFieldValueString("TaxCompanyCode");
                        cTaxAmount = r.NZFieldValueCurrency("TaxTotalAmount");
                        cTaxTax = r.NZFieldValueCurrency("TaxTotalTax");
                        lTaxTempTaxCodeID = r.NZFieldValueInt("TaxTempTaxCodeID");
                        Invoice.InvoiceType = "I";
                        Invoice.Description = r.FieldValueString("Description");
                        Invoice.CustomerID = r.FieldValueInt("CustomerID");
                        Invoice.BillToID = r.FieldValueInt("BillToID");
                        // The location is filled from CustomerID, not from a separate location
                        // column.
                        Invoice.LocationID = r.FieldValueInt("CustomerID");
                        Invoice.PONumber = r.FieldValueString("PONumber");
                        Invoice.TermID = r.NZFieldValueInt("TermID");
                        Invoice.SalesRepID = r.NZFieldValueInt("SalesRepID");
                        Invoice.MailToAttn = r.FieldValueString("MailToAttn");
                        Invoice.MailToName = r.FieldValueString("MailToName");
                        Invoice.MailToAddress = r.FieldValueString("MailToAddress");
                        Invoice.MailToCity = r.FieldValueString("MailToCity");
                        Invoice.MailToState = r.FieldValueString("MailToState");
                        Invoice.MailToZip = r.FieldValueString("MailToZip");
                        Invoice.MailToCountry = r.FieldValueString("MailToCountry");
                        Invoice.ShipToName = r.FieldValueString("ShipToName");
                        Invoice.ShipToAttn = r.FieldValueString("ShipToAttn");
                        Invoice.ShipToAddress = r.FieldValueString("ShipToAddress");
                        Invoice.ShipToCity = r.FieldValueString("ShipToCity");
                        Invoice.ShipToState = r.FieldValueString("ShipToState");
                        Invoice.ShipToZip = r.FieldValueString("ShipToZip");
                        Invoice.ShipToCountry = r.FieldValueString("ShipToCountry");
                        Invoice.TaxCodeID = r.NZFieldValueInt("TaxCodeID");
                        Invoice.Taxable = r.FieldValueBool("Taxable");
                        Invoice.GLID = r.FieldValueInt("GLID");
                        Invoice.BranchID = r.FieldValueInt("BranchID");
                        Invoice.ARBranchID = r.FieldValueInt("ARBranchID");
                        Invoice.SendMethodID = r.FieldValueInt("SendMethodID");
                        Invoice.SendContactID = r.NZFieldValueInt("SendContactID");

                        Invoice.ChargeMethodID = r.NZFieldValueInt("ChargeMethodID");
                        // A charge account is loaded only when the header names one and the charge
                        // method is the A/R account method; otherwise the invoice carries no
                        // charge account.
                        if (r.NZFieldValueInt("ChargeAccountID") != Basic.IDNull && Invoice.ChargeMethodID == (int)EI.ChargeMethodEnum.ARAccount)
                        {
                            CoARChargeAccount ChargeAccount = new CoARChargeAccount();
                            ChargeAccount.LoadByID(r.NZFieldValueInt("ChargeAccountID"));
                            Invoice.ChargeAccount = ChargeAccount;
                            Invoice.ChargeAccountInfo = ChargeAccount.ChargeAccountInfo;
                        }

                        Invoice.Module = "S/C";
                        Invoice.Source = Invoice.InvoiceType;
                        Invoice.Remarks = "";           //not currently used
                        // Total, AdjTotal and Due all start at the header total; Tax is the header
                        // tax stored separately.
                        Invoice.Total = r.FieldValueCurrency("Total");
                        Invoice.AdjTotal = Invoice.Total;
                        Invoice.Tax = r.FieldValueCurrency("Tax");
                        Invoice.Due = Invoice.Total;
                        Invoice.ReceivablePayable = new CoARAPReceivablePayable();

                        CoSHReportGroup reportGroup = new CoSHReportGroup();
                        // Copies the report group's primary report and each detail's report
                        // definition and Crystal export format into the invoice, so the saved
                        // invoice carries its own report list.
                        reportGroup.Load(r.FieldValueInt("ReportDefinitionGroupID"));

                        Invoice.PrimaryReportDefinitionID = reportGroup.PrimaryReportDefinitionID;

                        for (int i = 0; i < reportGroup.Details.Count; i++)
                        {
                            CoARInvoiceReportDefinitionGroupDetails Detail = new CoARInvoiceReportDefinitionGroupDetails();
                            Detail.ReportDefinitionID = reportGroup.Details[i].ReportDefinitionID;
                            Detail.CrystalExportFormatID = reportGroup.Details[i].CrystalExportFormatID;
                            Invoice.ReportDefinitions.Add(Detail);
                            Detail = null;
                        }

                        // Moves to the second result set, the grouped distribution totals built by
                        // the @Distributions batch.
                        r.NextResults();

                        // Each row becomes one debit distribution on the invoice's GL account. For
                        // example, bases of 100 with 10 discount plus tax details of 7 on the same
                        // branch, division and group give one row with Tax 7 and Total 97.
                        while (r.HasMoreRecords())
                        {
                            CoARAPReceivablePayableDist Distribution = new CoARAPReceivablePayableDist();

                            Distribution.BranchID = r.FieldValueInt("BranchID");
                            Distribution.DivisionID = r.FieldValueInt("DivisionID");
                            Distribution.BalanceSheetGroupID = r.FieldValueInt("BalanceSheetGroupID");
                            Distribution.GLTypeID = 1;          //debit
                            Distribution.GLID = Invoice.GLID;
                            Distribution.Amount = r.FieldValueCurrency("Total");
                            // The term discount base and the open amount both equal the full
                            // distribution amount, which includes tax.
                            Distribution.TermDiscountBaseAmount = Distribution.Amount;
                            Distribution.Tax = r.FieldValueCurrency("Tax");
                            Distribution.OpenAmount = Distribution.Amount;

                            Invoice.ReceivablePayable.Distributions.Add(Distribution);

                            Distribution = null;

                            r.MoveNext();
                        }
                    }

                    // Closes the nested results, then begins the transaction; every write below
                    // runs inside it until the commit.
                    Connection.CloseResults(r);
                }

                Connection.BeginTrans("PostQBillingToBilling", ref bBeginTrans);

                String tempBranchVal = string.Empty;
                String tempOVGBranchVal = string.Empty;

                sqlz = new SQLString();
                // One row per contract on the queued billing, joining the contract's stored dates
                // with the periods and next-rate values that the queued billing computed.
                sqlz.Append("SELECT c.ExpDate, c.BaseNextBillingDate, c.BaseLastBillingDate, c.BaseBillingCycleID, bc.BaseFromDate, bc.BaseToDate, c.BaseBillingStartDate,  c.BaseBilledThruDate, c.BaseAccrualStartDate, c.OverageBillingStartDate,  c.OverageBilledThruDate, c.OverageNextBillingDate, c.OverageLastBillingDate, c.OverageBillingCycleID, bc.OverageFromDate, bc.OverageToDate,bc.NextBaseAmount,bc.NextBaseMethod,bc.NextOvgMethod, c.MiscContinuous, c.MiscChargeAmount, c.ContractID, c.ContractLeaseID, c.ExtendedTypeID,c.BSABillForServices, c.SumIndividualBaseRates, bc.ProrateBillNow, bc.ProrateBillNowOverages, c.RenewedID, c.ContractStatusID, ");
                sqlz.Append(" bc.NextBaseIncreaseDate, bc.NextBaseScheduleDetailID, bc.NextMGBaseMethod, bc.NextMGBaseIncreaseDate, bc.NextMGBaseScheduleDetailID, bc.NextOvgIncreaseDate, bc.NextOvgScheduleDetailID, bc.BaseCyclesBilled, bc.OverageCyclesBilled, c.IssueCredit, bc.BaseBillingTypeID, bc.BaseRatePeriodType ");
                sqlz.Append(" FROM SCContracts c ");

                sqlz.Append("     INNER JOIN SCQBillingContracts bc ON bc.ContractID = c.ContractID  ");
                sqlz.Append(" WHERE bc.BillingID = [@BillingID] ");
                sqlz.addInt("@BillingID", lBillingID);

                if (Connection.GetNestedResults(sqlz.getSQLString(), out r))
                {
                    // Read once from the first row before the loop, so the lease and extended type
                    // come only from that contract.
                    if (r.FieldValueBool("ProrateBillNow") == false)
                    {
                        CustomerLeaseID = r.NZFieldValueInt("ContractLeaseID");
                        CustomerExtendedTypeID = r.NZFieldValueInt("ExtendedTypeID");
                    }
                    sqlStat = new SQLStatement();
                    while (r.HasMoreRecords())
                    {
                        // One SQLStatement is reset and reused for each contract update and later
                        // for the meter groups and the proposal.
                        sqlStat.Reset("SCContracts");

                        bUpdated = false;

                        // Prorate-bill-now contracts are billed through the day before expiration
                        // (an expiration on the 30th gives the 29th), and only for the Base
                        // billing type. Their base period is cleared so the normal base date
                        // advance below is skipped.
                        if (r.FieldValueBool("ProrateBillNow"))
                        {
                            if (r.FieldValueInt("BaseBillingTypeID") == (int)EI.SCBaseBillingTypeEnum.Base)
                            {
                                sqlStat.addDate("BaseBilledThruDate", r.FieldValueDateTime("ExpDate").AddDays(-1));
                            }

                            bUpdated = true;
                            dtBFromDate = Basic.DateNull;
                            dtBToDate = Basic.DateNull;
                        }
                        else
                        {
                            dtBFromDate = r.NZFieldValueDateTime("BaseFromDate");
                            dtBToDate = r.NZFieldValueDateTime("BaseToDate");
                        }

                        if (r.FieldValueBool("ProrateBillNowOverages"))
                        {
                            // With prorated overages, the overage billed-thru date moves to the
                            // day before expiration only when a credit is issued and the queued
                            // overage period has both dates.
                            if (r.FieldValueBool("IssueCredit") && r.NZFieldValueDateTime("OverageFromDate") != Basic.DateNull && r.NZFieldValueDateTime("OverageToDate") != Basic.DateNull)
                            {
                                sqlStat.addDate("OverageBilledThruDate", r.FieldValueDateTime("ExpDate").AddDays(-1));
                            }

                            bUpdated = true;
                            dtOFromDate = Basic.DateNull;
                            dtOToDate = Basic.DateNull;
                        }
                        else
                        {
                            dtOFromDate = r.NZFieldValueDateTime("OverageFromDate");
                            dtOToDate = r.NZFieldValueDateTime("OverageToDate");
                        }

                        // The normal base advance runs only when the queued billing has a full
                        // base period.
                        if (Basic.IsDateNull(dtBFromDate) == false && Basic.IsDateNull(dtBToDate) == false)
                        {
                            // The next base amount becomes the contract's base rate unless rates
                            // are summed from individual base rates, in which case the rate is
                            // left as is.
                            if (System.Convert.IsDBNull(r.FieldValue("NextBaseAmount")) == false && r.FieldValueBool("SumIndividualBaseRates") == false)
                            {
                                sqlStat.addCurrency("BaseRate", r.FieldValueCurrency("NextBaseAmount"));
                                bUpdated = true;
                            }

                            // The next increase date and schedule detail are copied only when the
                            // queued billing chose a next base method, and likewise for the MG
                            // base values below.
                            if (r.FieldValue("NextBaseMethod") != System.DBNull.Value)
                            {
                                sqlStat.addZNDate("NextBaseIncreaseDate", r.NZFieldValueDateTime("NextBaseIncreaseDate"));
                                sqlStat.addZNInt("NextBaseScheduleDetailID", r.NZFieldValueInt("NextBaseScheduleDetailID"));
                            }

                            if (r.FieldValue("NextMGBaseMethod") != System.DBNull.Value)
                            {
                                sqlStat.addZNDate("NextMGBaseIncreaseDate", r.NZFieldValueDateTime("NextMGBaseIncreaseDate"));
                                sqlStat.addZNInt("NextMGBaseScheduleDetailID", r.NZFieldValueInt("NextMGBaseScheduleDetailID"));
                            }

                            tempBranchVal = Basic.SQLQuotedDateString(dtBToDate);
                            // The CASE only moves BaseBilledThruDate forward, with NULL read as
                            // 1/1/1900. For example, a stored date at the end of March stays put
                            // when the period ends in February.
                            sqlStat.addPreparedString("BaseBilledThruDate", "CASE WHEN " + tempBranchVal + " > ISNULL(SCContracts.BaseBilledThruDate,'1/1/1900') THEN " + tempBranchVal + " ELSE SCContracts.BaseBilledThruDate END");
                            if (r.NZFieldValueInt("BaseBillingCycleID") != Basic.IDNull)
                            {
                                BillingCycle = new CoSCBillingCycle();
                                BillingCycle.Load(r.FieldValueInt("BaseBillingCycleID"));

                                dtLast = r.NZFieldValueDateTime("BaseBillingStartDate");
                                cyclesBilled = r.FieldValueInt("BaseCyclesBilled");

                                // A cycle with zero Days takes the monthly path: cycles are
                                // counted from the billing start date, offset by the months
                                // between start and last billing.
                                if (BillingCycle.Days == 0)
                                {
                                    // With no start date but a billed-thru date present, the
                                    // projection uses the last billing date with a zero month
                                    // offset.
                                    if ((Basic.IsDateNull(dtLast) == true && !Basic.IsDateNull(r.NZFieldValueDateTime("BaseBilledThruDate"))) || BillingCycle.Days != 0)
                                    {
                                        lTemp = 0;
                                        dtLast = r.NZFieldValueDateTime("BaseLastBillingDate");
                                    }
                                    else
                                    {
                                        // With neither a start date nor a billed-thru date, the
                                        // last billing date also becomes the stored start date, so
                                        // the month offset works out to zero.
                                        if (Basic.IsDateNull(dtLast) == true)
                                        {
                                            dtLast = r.NZFieldValueDateTime("BaseLastBillingDate");
                                            sqlStat.addZNDate("BaseBillingStartDate", dtLast);
                                        }

                                        lTemp = DateUtils.MonthDiff(dtLast, r.FieldValueDateTime("BaseLastBillingDate"));
                                    }

                                    // Last and next billing dates are cyclesBilled and
                                    // cyclesBilled + 1 cycles from the anchor date.
                                    sqlStat.addDate("BaseLastBillingDate", BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, cyclesBilled));
                                    sqlStat.addDate("BaseNextBillingDate", BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, cyclesBilled + 1));
                                }
                                else
                                {
                                    // A cycle with a day count projects from the last billing date
                                    // through AddCycleCount, with the same cyclesBilled and +1
                                    // pair.
                                    dtLast = r.NZFieldValueDateTime("BaseLastBillingDate");
                                    sqlStat.addDate("BaseLastBillingDate", BillingCycle.AddCycleCount(dtLast, cyclesBilled));
                                    sqlStat.addDate("BaseNextBillingDate", BillingCycle.AddCycleCount(dtLast, cyclesBilled + 1));
                                }
                            }
                            else
                            {
                                // Without a base billing cycle the contract gets no next base
                                // billing date.
                                sqlStat.addPreparedString("BaseNextBillingDate", "NULL");
                            }

                            bUpdated = true;
                        }

                        // Overage dates follow the same rules as the base dates, using the overage
                        // cycle, start date and cycles billed.
                        if (Basic.IsDateNull(dtOFromDate) == false && Basic.IsDateNull(dtOToDate) == false)
                        {
                            if (r.FieldValue("NextOvgMethod") != System.DBNull.Value)
                            {
                                sqlStat.addZNDate("NextOvgIncreaseDate", r.NZFieldValueDateTime("NextOvgIncreaseDate"));
                                sqlStat.addZNInt("NextOvgScheduleDetailID", r.NZFieldValueInt("NextOvgScheduleDetailID"));
                            }

                            tempOVGBranchVal = Basic.SQLQuotedDateString(dtOToDate);
                            sqlStat.addPreparedString("OverageBilledThruDate", "CASE WHEN " + tempOVGBranchVal + " > ISNULL(SCContracts.OverageBilledThruDate,'1/1/1900') THEN " + tempOVGBranchVal + " ELSE SCContracts.OverageBilledThruDate END ");

                            if (r.NZFieldValueInt("OverageBillingCycleID") != Basic.IDNull)
                            {
                                // The base cycle is reused only when the overage cycle has the
                                // same ID; otherwise the overage cycle is loaded.
                                if (BillingCycle != null && r.FieldValueInt("BaseBillingCycleID") != r.FieldValueInt("OverageBillingCycleID"))
                                {
                                    BillingCycle = null;
                                }
                                if (BillingCycle == null)
                                {
                                    BillingCycle = new CoSCBillingCycle();
                                    BillingCycle.Load(r.FieldValueInt("OverageBillingCycleID"));
                                }

                                dtLast = r.NZFieldValueDateTime("OverageBillingStartDate");
                                int ovgCyclesBilled = r.FieldValueInt("OverageCyclesBilled");

                                if (BillingCycle.Days == 0)
                                {
                                    if ((Basic.IsDateNull(dtLast) == true && !Basic.IsDateNull(r.NZFieldValueDateTime("OverageBilledThruDate"))) || BillingCycle.Days != 0)
                                    {
                                        lTemp = 0;
                                        dtLast = r.NZFieldValueDateTime("OverageLastBillingDate");
                                    }
                                    else
                                    {
                                        if (Basic.IsDateNull(dtLast) == true)
                                        {
                                            dtLast = r.FieldValueDateTime("OverageLastBillingDate");
                                            sqlStat.addDate("OverageBillingStartDate", dtLast);

                                        }

                                        lTemp = DateUtils.MonthDiff(dtLast, r.FieldValueDateTime("OverageLastBillingDate"));
                                    }

                                    sqlStat.addDate("OverageLastBillingDate", BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, ovgCyclesBilled));
                                    sqlStat.addDate("OverageNextBillingDate", BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, ovgCyclesBilled + 1));
                                }
                                else
                                {
                                    dtLast = r.NZFieldValueDateTime("OverageLastBillingDate");
                                    sqlStat.addDate("OverageLastBillingDate", BillingCycle.AddCycleCount(dtLast, ovgCyclesBilled));
                                    sqlStat.addDate("OverageNextBillingDate", BillingCycle.AddCycleCount(dtLast, ovgCyclesBilled + 1));
                                }
                            }
                            else
                            {
                                sqlStat.addPreparedString("OverageNextBillingDate", "NULL");
                            }

                            bUpdated = true;
                        }

                        BillingCycle = null;

                        // An explicit new status replaces the contract status, and status 6 also
                        // stamps Activated with dt and sets Active. Without one, a contract at
                        // status 2 moves to 4.
                        if (lNewStatusID > 0)
                        {
                            sqlStat.addInt("ContractStatusID", lNewStatusID);
                            if (lNewStatusID == 6)
                            {
                                sqlStat.addDateTime("Activated", dt);
                                sqlStat.addBool("Active", true);
                            }
                            bUpdated = true;
                        }
                        else if (r.FieldValueInt("ContractStatusID") == 2)
                        {
                            //Proposal Pending Approval (move to Approved status)
                            sqlStat.addInt("ContractStatusID", 4);

                            bUpdated = true;
                        }

                        // Non-continuous misc charges are zeroed once billed, so they do not
                        // repeat on later billings.
                        if (r.FieldValueBool("MiscContinuous") == false)
                        {
                            sqlStat.addCurrency("MiscChargeAmount", 0);
                            bUpdated = true;
                        }

                        // Billed is always set, so bUpdated is true by this point and each
                        // contract row is updated.
                        sqlStat.addBool("Billed", true);
                        bUpdated = true;


                        sqlStat.Where.Append(" ContractID = [@ContractID]");
                        sqlStat.Where.addInt("@ContractID", r.FieldValueInt("ContractID"));
                        if (bUpdated) Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.Update);
                        r.MoveNext();
                    }
                }

                Connection.CloseResults(r);

                sqlz.Reset();
                // Meter groups of the billed contracts that have an overage cycle and a queued
                // overage period get their own overage dates advanced.
                sqlz.Append("SELECT cmg.ContractMeterGroupID, c.ExpDate,c.OverageBillingStartDate,  c.OverageBilledThruDate, cmg.OverageNextBillingDate, cmg.OverageLastBillingDate, cmg.OverageBillingCycleID, bmg.OverageFromDate, bmg.OverageToDate,c.ContractID, bmg.OverageCyclesBilled, bc.ProrateBillNowOverages, c.IssueCredit ");
                sqlz.Append(" FROM SCContractMeterGroups cmg ");

                sqlz.Append("     INNER JOIN SCContracts c ON cmg.ContractID = c.ContractID  ");
                sqlz.Append("     INNER JOIN SCQBillingMeterGroups bmg ON bmg.ContractMeterGroupID = cmg.ContractMeterGroupID  ");
                sqlz.Append("     INNER JOIN SCQBillingContracts bc ON bc.ContractID = c.ContractID ");
                sqlz.Append(" WHERE cmg.OverageBillingCycleID IS NOT NULL AND bmg.OverageFromDate IS NOT NULL  AND bc.BillingID = [@BillingID] ");
                sqlz.addInt("@BillingID", lBillingID);

                if (Connection.GetNestedResults(sqlz.getSQLString(), out r))
                {
                    while (r.HasMoreRecords())
                    {
                        sqlStat.Reset("SCContractMeterGroups");

                        bUpdated = false;
                        if (r.NZFieldValueInt("OverageBillingCycleID") != Basic.IDNull)
                        {
                            // Prorated overages only move billed-thru to the day before contract
                            // expiration, and only when a credit is issued and both period dates
                            // exist; otherwise the group is left untouched.
                            if (r.FieldValueBool("ProrateBillNowOverages"))
                            {
                                if (r.FieldValueBool("IssueCredit") && r.NZFieldValueDateTime("OverageFromDate") != Basic.DateNull && r.NZFieldValueDateTime("OverageToDate") != Basic.DateNull)
                                {
                                    sqlStat.addDate("OverageBilledThruDate", r.FieldValueDateTime("ExpDate").AddDays(-1));
                                    bUpdated = true;
                                }
                            }
                            else
                            {
                                BillingCycle = new CoSCBillingCycle();
                                BillingCycle.Load(r.FieldValueInt("OverageBillingCycleID"));

                                dtLast = r.NZFieldValueDateTime("OverageBillingStartDate");
                                int ovgCyclesBilled = r.NZFieldValueInt("OverageCyclesBilled");

                                if (BillingCycle.Days == 0)
                                {
                                    if ((Basic.IsDateNull(dtLast) == true && !Basic.IsDateNull(r.NZFieldValueDateTime("OverageBilledThruDate"))) || BillingCycle.Days != 0)
                                    {
                                        lTemp = 0;
                                        dtLast = r.NZFieldValueDateTime("OverageLastBillingDate");
                                    }
                                    else
                                    {
                                        if (Basic.IsDateNull(dtLast) == true)
                                        {
                                            dtLast = r.FieldValueDateTime("OverageLastBillingDate");

                                            sqlStat.addDate("OverageBillingStartDate", dtLast);
                                        }

                                        lTemp = DateUtils.MonthDiff(dtLast, r.FieldValueDateTime("OverageLastBillingDate"));
                                    }

                                    sqlStat.addDate("OverageLastBillingDate", BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, ovgCyclesBilled));
                                    // For meter groups the candidate billed-thru date is the newly
                                    // projected next billing date, not the queued period end.
                                    tempOvgBilledThru = Basic.SQLQuotedDateString(BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, ovgCyclesBilled + 1));
                                    sqlStat.addDate("OverageNextBillingDate", BillingCycle.AddMonthlyCycleCount(dtLast, lTemp, ovgCyclesBilled + 1));

                                    bUpdated = true;
                                }
                                else
                                {
                                    dtLast = r.NZFieldValueDateTime("OverageLastBillingDate");

                                    sqlStat.addDate("OverageLastBillingDate", BillingCycle.AddCycleCount(dtLast, ovgCyclesBilled));

                                    tempOvgBilledThru = Basic.SQLQuotedDateString(BillingCycle.AddCycleCount(dtLast, ovgCyclesBilled + 1));
                                    sqlStat.addDate("OverageNextBillingDate", BillingCycle.AddCycleCount(dtLast, ovgCyclesBilled + 1));

                                    bUpdated = true;
                                }

                                // As with contracts, the CASE keeps OverageBilledThruDate from
                                // ever moving backward, with NULL read as 1/1/1900.
                                sqlStat.addPreparedString("OverageBilledThruDate", "CASE WHEN " + tempOvgBilledThru + " > ISNULL(SCContractMeterGroups.OverageBilledThruDate,'1/1/1900') THEN " + tempOvgBilledThru + " ELSE SCContractMeterGroups.OverageBilledThruDate END ");
                            }
                        }
                        else
                        {
                            sqlStat.addPreparedString("OverageNextBillingDate", "NULL");
                            bUpdated = true;
                        }

                        // Meter groups are updated only when something was set, unlike contracts,
                        // which always get Billed.
                        if (bUpdated)
                        {
                            sqlStat.Where.Append(" ContractMeterGroupID = [@ContractMeterGrouID]");
                            sqlStat.Where.addInt("@ContractMeterGrouID", r.FieldValueInt("ContractMeterGroupID"));
                            Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.Update);
                        }

                        r.MoveNext();
                    }
                }
                Connection.CloseResults(r);

                // Starts true so that the uniqueness loop below checks the chosen number at least
                // once.
                bExists = true;

                if (bFromProposal == true)
                {
                    strProposalNumber = Connection.GetSingleDBValueString("ProposalNumber", "SCProposals", " BillingID = " + lBillingID.ToString());
                }

                if (bFromProposal == true)
                {
                    // When the UseProposalNumber setting is on, the proposal number is the invoice
                    // number. Otherwise the next "I" counter value is drawn and the description
                    // notes the proposal number.
                    if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.System_Core, "UseProposalNumber"))
                    {
                        strInvoiceNumber = strProposalNumber;
                        strDescriptionPrefix = "";
                    }
                    else
                    {
                        ////Increment the I Counter
                        strDescriptionPrefix = String.Concat("Originated from Proposal: ", strProposalNumber, " ");
                        strInvoiceNumber = Core.GetRegCounter(0, "Config\\A/R", "I");
                    }
                }
                else
                {
                    ////Increment the I Counter
                    strInvoiceNumber = Core.GetRegCounter(0, "Config\\A/R", "I");
                    strDescriptionPrefix = "";
                }

                // Draws further counter values until no type "I" invoice in ARInvoices has the
                // number; a proposal number that is already taken is also replaced by a counter
                // value.
                while (bExists == true)
                {
                    result = String.Concat("SELECT 1 FROM ARInvoices WHERE Type = ", Basic.SQLQuotedString("I"), " AND InvoiceNumber = ", Basic.SQLQuotedString(strInvoiceNumber));
                    if (Connection.GetResults(result, out r) == false)
                        bExists = false;
                    else
                    {
                        strInvoiceNumber = Core.GetRegCounter(0, "Config\\A/R", "I");
                    }

                    Connection.CloseResults(r);
                }

                Invoice.InvoiceNumber = strInvoiceNumber;
                Invoice.Reference = strInvoiceNumber;
                // The prefixed description is cut to its first 255 characters; without a prefix
                // the header description is left as loaded.
                if (strDescriptionPrefix != "")
                {
                    Invoice.Description = strDescriptionPrefix + Invoice.Description;
                    Invoice.Description = Invoice.Description.Substring(0, Invoice.Description.Length > 255 ? 255 : Invoice.Description.Length);
                }
                Invoice.TransDate = dt;
                Invoice.DatePeriod = lDatePeriod;
                Invoice.Period = lperiod;
                Invoice.TermDiscountRate = dTermDiscountRate;
                Invoice.TermDiscountDate = (dTermDiscountRate != 0 ? dtTermDiscountDate : Basic.DateNull);
                Invoice.DueDate = dtDueDate;

                //Create and Save the Invoice and Distribution records
                if (!string.IsNullOrEmpty(strTaxTempTransRefNumber))
                {
                    Invoice.TaxCodeID = lTaxTempTaxCodeID;
                }

                // The saved invoice ID is needed by SaveReportDefinitions and the posting
                // procedure, so the save must come first.
                lTemp = Invoice.Save(strTaxTempTransRefNumber, strTaxCompanyCode, cTaxAmount, cTaxTax);
                Invoice.SaveReportDefinitions(lTemp);


                cmd = new Command();
                // The procedure receives the user (8 characters), the invoice date, the billing,
                // the batch (15 characters), the first-time flag and the new invoice ID.
                cmd.SetProcedure("SC_PostQBillingToBilling", 6);
                cmd.AddString("@vs_UserID", AppUserName, 8);
                cmd.AddDate("@vd_Date", Invoice.TransDate);
                cmd.AddID("@vi_BillingID", lBillingID);
                cmd.AddString("@vs_Batch", strBatch, 15);
                cmd.AddBool("@vb_FirstTime", bFirstTime);
                cmd.AddID("@vi_InvoiceID", lTemp);
                Connection.ExecuteCommand(cmd);

                iRetVal = lTemp;

                // For proposals, the SCProposals row found by BillingID is given the invoice ID,
                // and BillingID is written through addZNInt with 0. This matches on BillingID, so
                // it must run before the queued billing is deleted.
                if (bFromProposal == true)
                {
                    sqlStat.Reset("SCProposals");
                    sqlStat.addInt("InvoiceID", iRetVal);
                    sqlStat.addZNInt("BillingID", 0);
                    sqlStat.Where.Append(" BillingID = [@BillingID]");
                    sqlStat.Where.addInt("@BillingID", lBillingID);
                    Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.Update);

                }
                sqlStat = null;

                // A failed save rolls back every contract, meter group, proposal and invoice write
                // done since BeginTrans and returns the failing ID.
                if (iRetVal <= Basic.IDNull)
                {

                    cmd = null;
                    Connection.RollbackTrans("PostQBillingToBilling", bBeginTrans);

                    return iRetVal;
                }

                // The queued billing is deleted only after the invoice and posting succeeded, so a
                // failure leaves it queued for another attempt.
                DeleteQBilling(lBillingID);
                cmd = null;

                CoSHAmortization Amortization;

                // Amortization posting needs a lease from the first contract row, an
                // amortization-setup lease extended type and a base period start, which is the
                // last row's start. It uses mode 1 and the new invoice ID.
                if (CustomerLeaseID != Basic.IDNull && CustomerExtendedTypeID == (int)EI.SCExtendedTypeEnum.AmortizationSetupLease && Basic.IsDateNull(dtBFromDate) == false)
                {
                    Amortization = new CoSHAmortization();
                    Amortization.SetMode(1);

                    Amortization.PostInvoice(CustomerLeaseID, iRetVal, dtBFromDate);
                    Amortization = null;
                }

                // The commit passes the flag by ref, so the finally block sees whether a rollback
                // is still needed.
                Connection.CommitTrans("PostQBillingToBilling", ref bBeginTrans);

            }
            finally
            {

                // Reached on success, after the early rollback and on exceptions; it rolls back
                // whenever the begin flag is still set.
                if (bBeginTrans)
                    Connection.RollbackTrans("PostQBillingToBilling", bBeginTrans);

            }

            return iRetVal;
        }

        #endregion

    }
}
