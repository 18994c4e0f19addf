CREATE VIEW v_SCEquipmentPreview AS
SELECT e.EquipmentID, e.SerialNumberID, e.EquipmentNumber, cond.ConditionName AS EquipCondition,
    CASE WHEN ISNULL(e.Active, 0) = 1 THEN 'Active' ELSE 'Inactive' END AS EquipStatus,
    r.Display AS LastMeter, cu.CustomerName, loc.CustomerName AS LocationName, 1 AS BaseTypeID
FROM SCEquipments e
    LEFT JOIN SCEquipmentConditions cond ON cond.SCEquipmentConditionID = e.ConditionID
    LEFT JOIN MTMeterReadings r ON r.MeterReadingID = e.MostRecentDefaultMeterReadingID
    LEFT JOIN ARCustomers cu ON cu.CustomerID = e.CustomerID
    LEFT JOIN ARCustomers loc ON loc.CustomerID = e.LocationID;
GO
CREATE VIEW v_SCContractBillingData AS
-- one row per contract with what the billing and accrual runs read from it (SC_ContractsBilling, SC_Accruals): its own
-- columns, its cycles' lengths in months and days, its adjustment code, lease, bill-to and branch, and the dates billed
-- and accrued through
SELECT c.ContractID, c.ContractNumber, c.CustomerID, c.BillToID, c.TermID, c.ChargeMethodID, c.ChargeAccountID, ISNULL(c.ContractStatusID, 0) AS ContractStatusID,
    ISNULL(c.ReportDefinitionGroupID, 0) AS ReportDefinitionGroupID, ISNULL(c.ReportDefinitionDocSendMethodID, 0) AS SendMethodID,
    c.ReportDefinitionContactID AS SendContactID, c.BillToAttn, bt.CustomerName AS BillToName, c.BillToAddress, c.BillToCity, c.BillToState, c.BillToZip,
    c.BillToCountry, cu.Attn AS ShipToAttn, cu.CustomerName AS ShipToName, cu.Address AS ShipToAddress, cu.City AS ShipToCity, cu.State AS ShipToState,
    cu.Zip AS ShipToZip, cu.Country AS ShipToCountry, c.PONumber, c.SalesRepID, c.JobID, ISNULL(c.BranchID, 0) AS BranchID,
    ISNULL(br.DefaultARBranchID, ISNULL(c.BranchID, 0)) AS DefaultARBranchID, c.DivisionID, c.LeaseDivisionID, c.StartDate, c.ExpDate, c.Terminated,
    ISNULL(c.GroupInvoices, 0) AS GroupInvoices, c.RenewedID, ISNULL(c.IssueCredit, 0) AS IssueCredit, ISNULL(c.UnearnedBalance, 0) AS UnearnedBalance,
    CASE WHEN ISNULL(c.UnearnedBalance, 0) <> 0 THEN 1 ELSE 0 END AS UnearnedBalanceExists, ISNULL(c.SumIndividualBaseRates, 0) AS SumIndividualBaseRates,
    c.ExpCopiesActualExpDate, ISNULL(c.ExpCopies, 0) AS ExpCopies, c.BaseDistributionCodeID, c.BillCodeID, sla.ServiceHourCodeID,
    ISNULL(c.BSABillForServices, 0) AS BSABillForServices, ISNULL(c.BSABillingDiscountBalance, 0) AS BSABillingDiscountBalance,
    ISNULL(c.BSAMinimumBalance, 0) AS BSAMinimumBalance, c.BSAMinimumBilling, ISNULL(c.BSARebillType, 0) AS BSARebillType,
    0 AS BaseEarnedAmount, 0 AS DiscountEarnedAmount, 0 AS BSABillingDiscountAmount,
    ISNULL(c.BaseRate, 0) AS BaseRate, ISNULL(c.BaseRatePeriod, 1) AS BaseRatePeriod, ISNULL(c.BaseRatePeriodType, 1) AS BaseRatePeriodType,
    ISNULL(c.BaseArrears, 0) AS BaseArrears, ISNULL(c.BasePreBillingNoDays, 0) AS BasePreBillingNoDays,
    ISNULL(c.BasePreBillingNoMonths, 0) AS BasePreBillingNoMonths, ISNULL(c.Accrual, 0) AS Accrual, ISNULL(c.UseIndividualTaxCodes, 0) AS UseIndividualTaxCodes,
    c.TaxCodeID, c.TaxExemptCodeID, c.Taxable, ISNULL(c.ExtendedTypeID, 1) AS ExtendedTypeID,
    ISNULL(c.EnableBaseCycleConsolidation, 0) AS EnableBaseCycleConsolidation, ISNULL(c.EnableOverageCycleConsolidation, 0) AS EnableOverageCycleConsolidation,
    ISNULL(c.Message, '') AS Message, ISNULL(c.MessReqAcknowledgment, 0) AS MessReqAcknowledgment,
    CASE WHEN EXISTS (SELECT 1 FROM SCContractDetails d WHERE d.ContractID = c.ContractID AND d.ProrateStartBillNow = 1) THEN 1 ELSE 0 END
        AS ProrateBillNowBase,
    CASE WHEN EXISTS (SELECT 1 FROM SCContractDetails d WHERE d.ContractID = c.ContractID AND d.ProrateEndBillNow = 1) THEN 1 ELSE 0 END
        AS ProrateBillNowOverages,
    c.BaseBillingCycleID, bbc.Years * 12 + bbc.Months AS BaseBillingCycleMonths, bbc.Days AS BaseBillingCycleDays, c.BaseBillingStartDate,
    c.BaseLastBillingDate, c.BaseNextBillingDate, c.BaseBilledThruDate, c.BaseBilledThruDateInitial,
    (SELECT MAX(r.BeginDate) FROM SCContractScheduleRates r WHERE r.ContractID = c.ContractID) AS MaxBaseScheduleDate,
    NULL AS EarliestUnBilledProrateDate, NULL AS EarliestUnAccruedProrateDate,
    c.OverageBillingCycleID, obc.Years * 12 + obc.Months AS OverageBillingCycleMonths, obc.Days AS OverageBillingCycleDays, c.OverageBillingStartDate,
    c.OverageLastBillingDate, c.OverageNextBillingDate, c.OverageBilledThruDate, c.OverageBilledThruDateInitial,
    c.BaseAccrualCycleID, abc.Years * 12 + abc.Months AS BaseAccrualCycleMonths, abc.Days AS BaseAccrualCycleDays, c.BaseAccrualStartDate,
    c.BaseLastAccrualDate, c.BaseNextAccrualDate, c.BaseAccruedThruDate, c.BaseAccruedThruDateInitial,
    c.ContractAdjCodeID, adj.Description AS ContractAdjDescription, adj.BaseGLID AS ContractAdjBaseGLID, adj.BaseDeptID AS ContractAdjBaseDeptID,
    adj.BaseTaxFlagID AS ContractAdjBaseTaxFlagID, adj.BaseTaxFlag AS ContractAdjBaseTaxFlag, adj.OverageGLID AS ContractAdjOverageGLID,
    adj.OverageDeptID AS ContractAdjOverageDeptID, adj.OverageTaxFlagID AS ContractAdjOverageTaxFlagID, adj.OverageTaxFlag AS ContractAdjOverageTaxFlag,
    adj.BaseRate AS ContractAdjBaseRate, adj.BasePercent AS ContractAdjBasePercent, adj.OverageRate AS ContractAdjOverageRate,
    adj.OveragePercent AS ContractAdjOveragePercent,
    c.ContractLeaseID AS LeaseID, ISNULL(l.SumIndividualAmounts, 0) AS LeaseSumIndividualAmounts,
    ISNULL(l.UseIndividualTaxcodes, 0) AS LeaseUseIndividualTaxCodes, l.PaymentAmount AS LeasePaymentAmount, l.GLAccountID AS LeaseGLAccountID,
    l.GLDeptID AS LeaseGLDeptID, l.TaxFlagID AS LeaseTaxFlagID, l.TaxFlag AS LeaseTaxFlag,
    c.MiscChargeGLID, c.MiscChargeDeptID, ISNULL(c.MiscChargeTaxFlagID, 0) AS MiscChargeTaxFlagID, ISNULL(c.MiscChargeTaxFlag, 0) AS MiscChargeTaxFlag,
    ISNULL(c.Active, 0) AS Active
FROM SCContracts c
    LEFT JOIN ARCustomers bt ON bt.CustomerID = c.BillToID
    LEFT JOIN ARCustomers cu ON cu.CustomerID = c.CustomerID
    LEFT JOIN GLBranches br ON br.BranchID = c.BranchID
    LEFT JOIN SCSLACodes sla ON sla.SLACodeID = c.SLACodeID
    LEFT JOIN SCBillingCycles bbc ON bbc.BillingCycleID = c.BaseBillingCycleID
    LEFT JOIN SCBillingCycles obc ON obc.BillingCycleID = c.OverageBillingCycleID
    LEFT JOIN SCBillingCycles abc ON abc.BillingCycleID = c.BaseAccrualCycleID
    LEFT JOIN SCContractAdjustmentCodes adj ON adj.ContractAdjCodeID = c.ContractAdjCodeID
    LEFT JOIN SCContractLeases l ON l.ContractLeaseID = c.ContractLeaseID;
GO
