CREATE PROCEDURE SC_PostQBillingToBilling @vs_UserID varchar(50), @vd_Date datetime, @vi_BillingID int, @vs_Batch varchar(15) = NULL,
        @vb_FirstTime bit = 0,
    @vi_InvoiceID int
AS
BEGIN
    -- The queued billing becomes the billing history of its invoice (the contracts' next dates are moved by the caller).
    INSERT INTO SCBillings (InvoiceID, Batch, CustomerID, BillToID, Description, Total, Tax, CreatorID, UpdatorID, CreateDate)
    SELECT @vi_InvoiceID, @vs_Batch, CustomerID, BillToID, Description, Total, Tax, @vs_UserID, @vs_UserID, GETDATE()
    FROM SCQBillings WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingContracts (
        InvoiceID, Void, ContractDetailID, ContractID, ExtendedTypeID, PONumber, BaseFromDate, BaseToDate, BaseCyclesBilled, BaseBillingTypeID,
        SumIndividualBaseRates, BaseAmount, MGBaseAmount, DiscAmount, OverageFromDate, OverageToDate, OverageCyclesBilled, Copies, ExpCopies,
        AccumulatedCopies, OverageAmount, BillForServices, BaseEarnedAmount, DiscountEarnedAmount, MinimumBalance, MinimumBilling, UnearnedBalance,
        Amount, MiscChargeAmount, MiscChargeDescription, MiscChargeDeptID, MiscChargeGLID, MiscChargeTaxFlagID, MiscChargeTaxFlag, MiscContinuous,
        MiscChargeBillCycleFlag, ContractAdjDescription, ContractAdjBaseAmount, ContractAdjBaseGLID, ContractAdjBaseDeptID, ContractAdjBaseTaxFlagID,
        ContractAdjBaseTaxFlag, ContractAdjOverageAmount, ContractAdjOverageGLID, ContractAdjOverageDeptID, ContractAdjOverageTaxFlagID,
        ContractAdjOverageTaxFlag, LeaseAmount, LeaseTaxFlagID, LeaseTaxFlag, LeaseGLID, LeaseDeptID, LeaseSumIndividualAmounts,
        LeaseUseIndividualTaxCodes, UseIndividualTaxCodes, TaxCodeID, TaxExemptCodeID, Taxable, BranchID, DivisionID, BalanceSheetGroupID,
        LeaseDivisionID, LeaseBalanceSheetGroupID, Accrual, ProrateBillNow, ProrateBillNowOverages, CreatorID, UpdatorID, BillingContractID,
        NonAdjustedBaseLastBillingDate, NonAdjustedBaseNextBillingDate, NonAdjustedBaseBillingStartDate, NonAdjustedOverageLastBillingDate,
        NonAdjustedOverageNextBillingDate, NonAdjustedOverageBillingStartDate, CurNonAdjustedBaseAmount, BaseRatePeriod, BaseRatePeriodType,
        ContractStatusID)
    SELECT
        @vi_InvoiceID, 0, ContractDetailID, ContractID, ExtendedTypeID, PONumber, BaseFromDate, BaseToDate, BaseCyclesBilled, BaseBillingTypeID,
        SumIndividualBaseRates, BaseAmount, MGBaseAmount, DiscAmount, OverageFromDate, OverageToDate, OverageCyclesBilled, Copies, ExpCopies,
        AccumulatedCopies, OverageAmount, BillForServices, BaseEarnedAmount, DiscountEarnedAmount, MinimumBalance, MinimumBilling, UnearnedBalance,
        Amount, MiscChargeAmount, MiscChargeDescription, MiscChargeDeptID, MiscChargeGLID, MiscChargeTaxFlagID, MiscChargeTaxFlag, MiscContinuous,
        MiscChargeBillCycleFlag, ContractAdjDescription, ContractAdjBaseAmount, ContractAdjBaseGLID, ContractAdjBaseDeptID, ContractAdjBaseTaxFlagID,
        ContractAdjBaseTaxFlag, ContractAdjOverageAmount, ContractAdjOverageGLID, ContractAdjOverageDeptID, ContractAdjOverageTaxFlagID,
        ContractAdjOverageTaxFlag, LeaseAmount, LeaseTaxFlagID, LeaseTaxFlag, LeaseGLID, LeaseDeptID, LeaseSumIndividualAmounts,
        LeaseUseIndividualTaxCodes, UseIndividualTaxCodes, TaxCodeID, TaxExemptCodeID, Taxable, BranchID, DivisionID, BalanceSheetGroupID,
        LeaseDivisionID, LeaseBalanceSheetGroupID, Accrual, ProrateBillNow, ProrateBillNowOverages, CreatorID, UpdatorID, BillingContractID,
        NonAdjustedBaseLastBillingDate, NonAdjustedBaseNextBillingDate, NonAdjustedBaseBillingStartDate, NonAdjustedOverageLastBillingDate,
        NonAdjustedOverageNextBillingDate, NonAdjustedOverageBillingStartDate, CurNonAdjustedBaseAmount, BaseRatePeriod, BaseRatePeriodType,
        ContractStatusID
    FROM SCQBillingContracts WHERE BillingID = @vi_BillingID;
    -- a void puts the contract back as it was: its cycles and the status it had before this billing
    UPDATE SCBillingContracts SET PrevContractStatusID = ContractStatusID,
        ContractStatusID = (SELECT c.ContractStatusID FROM SCContracts c WHERE c.ContractID = SCBillingContracts.ContractID),
        BaseBillingCycleID = (SELECT c.BaseBillingCycleID FROM SCContracts c WHERE c.ContractID = SCBillingContracts.ContractID),
        OverageBillingCycleID = (SELECT c.OverageBillingCycleID FROM SCContracts c WHERE c.ContractID = SCBillingContracts.ContractID)
    WHERE InvoiceID = @vi_InvoiceID;
    INSERT INTO SCBillingEquipments (
        InvoiceID, ContractDetailID, EquipmentDetailID, EquipmentID, ItemID, Description, SCContractDetailInstance, ContractDetailTypeID,
        SCContractDetailID, ParentBillingEquipmentID, ParentSCContractDetailID, CombineWithParentBaseAmount, BaseAmount, Copies, MeterCount,
        BaseFromDate, BaseToDate, BillBaseFromDate, BillBaseToDate, OverageFromDate, OverageToDate, ProrateStart, ProrateEnd, PrevBaseFromDate,
        PrevBaseToDate, PrevBaseAmount, CurrentBaseAmount, BaseBillingTypeID, LocationID, Address, City, State, Zip, Country, LocationNotes,
        TaxCodeID, TaxExemptCodeID, Taxable, LeaseAmount, DistTaxAmount, DistMGBaseAmount, DistContractAdjBaseAmount, Quantity, UnitBaseAmount,
        DistCodeID, BranchID, DivisionID, BalanceSheetGroupID, LeaseDivisionID, LeaseBalanceSheetGroupID, CreatorID, UpdatorID)
    SELECT
        @vi_InvoiceID, ContractDetailID, EquipmentDetailID, EquipmentID, ItemID, Description, SCContractDetailInstance, ContractDetailTypeID,
        SCContractDetailID, ParentBillingEquipmentID, ParentSCContractDetailID, CombineWithParentBaseAmount, BaseAmount, Copies, MeterCount,
        BaseFromDate, BaseToDate, BillBaseFromDate, BillBaseToDate, OverageFromDate, OverageToDate, ProrateStart, ProrateEnd, PrevBaseFromDate,
        PrevBaseToDate, PrevBaseAmount, CurrentBaseAmount, BaseBillingTypeID, LocationID, Address, City, State, Zip, Country, LocationNotes,
        TaxCodeID, TaxExemptCodeID, Taxable, LeaseAmount, DistTaxAmount, DistMGBaseAmount, DistContractAdjBaseAmount, Quantity, UnitBaseAmount,
        DistCodeID, BranchID, DivisionID, BalanceSheetGroupID, LeaseDivisionID, LeaseBalanceSheetGroupID, CreatorID, UpdatorID
    FROM SCQBillingEquipments WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingContractBaseCycleCharges (
        InvoiceID, ContractDetailID, CycleChargeDetailID, BaseAmount, NextBaseAmount, NonAdjustedBaseAmount, LeaseAmount, NonAdjustedLeaseAmount,
        BaseFromDate, BaseToDate, BaseRatePeriod, BaseRatePeriodType, NonAdjustedBaseFromDate, NonAdjustedBaseToDate, BaseBillingStartDate,
        CreatorID, UpdatorID)
    SELECT
        @vi_InvoiceID, ContractDetailID, CycleChargeDetailID, BaseAmount, NextBaseAmount, NonAdjustedBaseAmount, LeaseAmount, NonAdjustedLeaseAmount,
        BaseFromDate, BaseToDate, BaseRatePeriod, BaseRatePeriodType, NonAdjustedBaseFromDate, NonAdjustedBaseToDate, BaseBillingStartDate,
        CreatorID, UpdatorID
    FROM SCQBillingContractBaseCycleCharges WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingEquipmentBaseCycleCharges (
        InvoiceID, ContractDetailID, BillingEquipmentID, EquipmentDetailID, CycleChargeDetailID, DistCodeDetailTypeID, Quantity, UnitBaseAmount,
        BaseAmount, NextBaseAmount, NonAdjustedBaseAmount, LeaseAmount, NonAdjustedLeaseAmount, PrincipalAmount, InterestAmount, BaseFromDate,
        BaseToDate, Bill, BaseRatePeriod, BaseRatePeriodType, NonAdjustedBaseFromDate, NonAdjustedBaseToDate, BaseBillingStartDate, CreatorID,
        UpdatorID)
    SELECT
        @vi_InvoiceID, ContractDetailID, BillingEquipmentID, EquipmentDetailID, CycleChargeDetailID, DistCodeDetailTypeID, Quantity, UnitBaseAmount,
        BaseAmount, NextBaseAmount, NonAdjustedBaseAmount, LeaseAmount, NonAdjustedLeaseAmount, PrincipalAmount, InterestAmount, BaseFromDate,
        BaseToDate, Bill, BaseRatePeriod, BaseRatePeriodType, NonAdjustedBaseFromDate, NonAdjustedBaseToDate, BaseBillingStartDate, CreatorID,
        UpdatorID
    FROM SCQBillingEquipmentBaseCycleCharges WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingContractMiscCharges (
        InvoiceID, ContractDetailID, BaseFromDate, BaseToDate, OverageFromDate, OverageToDate, ContractMiscChargeID, MiscChargeCodeID, Description,
        Quantity, Rate, GLID, DeptID, TaxFlagID, TaxFlag, BranchID, DivisionID, BalanceSheetGroupID, TaxCodeID, TaxExemptCodeID, Taxable, LocationID,
        Address, City, State, Zip, County, Country, BillWithID, BillFrequencyID, Amount, Method, PercentMinimumAmount, PercentMaximumAmount,
        CreatorID, UpdatorID)
    SELECT
        @vi_InvoiceID, ContractDetailID, BaseFromDate, BaseToDate, OverageFromDate, OverageToDate, ContractMiscChargeID, MiscChargeCodeID,
        Description, Quantity, Rate, GLID, DeptID, TaxFlagID, TaxFlag, BranchID, DivisionID, BalanceSheetGroupID, TaxCodeID, TaxExemptCodeID,
        Taxable, LocationID, Address, City, State, Zip, County, Country, BillWithID, BillFrequencyID, Amount, Method, PercentMinimumAmount,
        PercentMaximumAmount, CreatorID, UpdatorID
    FROM SCQBillingContractMiscCharges WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingEquipmentMiscCharges (
        InvoiceID, ContractDetailID, EquipmentDetailID, BillingEquipmentID, BaseFromDate, BaseToDate, OverageFromDate, OverageToDate,
        ContractDetailMiscChargeID, MiscChargeCodeID, Description, Quantity, Rate, GLID, DeptID, TaxFlagID, TaxFlag, BranchID, DivisionID,
        BalanceSheetGroupID, TaxCodeID, TaxExemptCodeID, Taxable, LocationID, Address, City, State, Zip, County, Country, BillWithID,
        BillFrequencyID, Amount, Method, PercentMinimumAmount, PercentMaximumAmount, CreatorID, UpdatorID)
    SELECT
        @vi_InvoiceID, ContractDetailID, EquipmentDetailID, BillingEquipmentID, BaseFromDate, BaseToDate, OverageFromDate, OverageToDate,
        ContractDetailMiscChargeID, MiscChargeCodeID, Description, Quantity, Rate, GLID, DeptID, TaxFlagID, TaxFlag, BranchID, DivisionID,
        BalanceSheetGroupID, TaxCodeID, TaxExemptCodeID, Taxable, LocationID, Address, City, State, Zip, County, Country, BillWithID,
        BillFrequencyID, Amount, Method, PercentMinimumAmount, PercentMaximumAmount, CreatorID, UpdatorID
    FROM SCQBillingEquipmentMiscCharges WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingMeterGroups (
        InvoiceID, BillingMeterGroupID, ContractMeterGroupID, ContractDetailID, NonAdjustedOverageNextBillingDate, NonAdjustedOverageLastBillingDate,
        OverageBillingCycleID, OverageToDate, BillMeterGroupBaseAmount, ContractID)
    SELECT
        @vi_InvoiceID, BillingMeterGroupID, ContractMeterGroupID, ContractDetailID, NonAdjustedOverageNextBillingDate,
        NonAdjustedOverageLastBillingDate, OverageBillingCycleID, OverageToDate, BillMeterGroupBaseAmount,
        (SELECT MIN(qc.ContractID) FROM SCQBillingContracts qc WHERE qc.BillingID = @vi_BillingID AND qc.ContractDetailID = SCQBillingMeterGroups.ContractDetailID)
    FROM SCQBillingMeterGroups WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingMeterGroupOverageCycleCharges (
        InvoiceID, OverageFromDate, OverageToDate, CoveredCopies, NonAdjustedCoveredCopies, BillingMeterGroupID)
    SELECT
        @vi_InvoiceID, OverageFromDate, OverageToDate, CoveredCopies, NonAdjustedCoveredCopies, BillingMeterGroupID
    FROM SCQBillingMeterGroupOverageCycleCharges WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingMeters (
        BillingMeterID, BeginMeterReadingID, EndMeterReadingID, SCContractDetailID, MeterID, BillingMeterGroupID)
    SELECT
        BillingMeterID, BeginMeterReadingID, EndMeterReadingID, SCContractDetailID, MeterID, BillingMeterGroupID
    FROM SCQBillingMeters WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingMeterBaseCycleCharges (
        DistBaseAmount, BillingMeterGroupID, Accrual, BaseFromDate, BaseToDate, DistBilledCoveredCopies, BillingMeterID)
    SELECT
        DistBaseAmount, BillingMeterGroupID, Accrual, BaseFromDate, BaseToDate, DistBilledCoveredCopies, BillingMeterID
    FROM SCQBillingMeterBaseCycleCharges WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingBases (InvoiceID, ContractDetailID, DetailID, GLID, DeptID, BillingGLID, BillingDeptID, Distribution, Amount, DiscGLID, DiscAmount,
        TaxFlagID, TaxFlag, TaxCodeID, TaxExemptCodeID, Taxable, LocationID, Address, City, State, Zip, County, Country, DistCodeID, BranchID, DivisionID,
        BalanceSheetGroupID, BaseLevel, Accrual, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, ContractDetailID, DetailID, GLID, DeptID, BillingGLID, BillingDeptID, Distribution, Amount, DiscGLID, DiscAmount,
        TaxFlagID, TaxFlag, TaxCodeID, TaxExemptCodeID, Taxable, LocationID, Address, City, State, Zip, County, Country, DistCodeID, BranchID, DivisionID,
        BalanceSheetGroupID, BaseLevel, Accrual, CreatorID, UpdatorID
    FROM SCQBillingBases WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingLeases (InvoiceID, ContractDetailID, DetailID, GLID, DeptID, Amount, TaxFlagID, TaxFlag, TaxCodeID, TaxExemptCodeID, Taxable,
        LocationID, Address, City, State, Zip, County, Country, BranchID, DivisionID, BalanceSheetGroupID, DistCodeID, DistCodeDetailTypeID, Distribution,
        Accrual, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, ContractDetailID, DetailID, GLID, DeptID, Amount, TaxFlagID, TaxFlag, TaxCodeID, TaxExemptCodeID, Taxable,
        LocationID, Address, City, State, Zip, County, Country, BranchID, DivisionID, BalanceSheetGroupID, DistCodeID, DistCodeDetailTypeID, Distribution,
        Accrual, CreatorID, UpdatorID
    FROM SCQBillingLeases WHERE BillingID = @vi_BillingID;
    -- The invoice's lines: each base distribution (less its discount, which goes to the discount account), lease, overage,
    -- misc charge and overage minimum credits its account; AR_PostInvoice (through SC_PostBilling) posts them.
    DECLARE @Lines int;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingBases q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), 'Base charge', q.GLID, q.DeptID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.Amount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingBases q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), @vs_UserID, @vs_UserID
    FROM SCQBillingBases q WHERE q.BillingID = @vi_BillingID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingBases q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID)) AND ISNULL(q2.DiscAmount, 0) <> 0 AND q2.DiscGLID IS NOT NULL), 'Base discount', q.DiscGLID, NULL, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, -q.DiscAmount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingBases q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID)) AND ISNULL(q2.DiscAmount, 0) <> 0 AND q2.DiscGLID IS NOT NULL), @vs_UserID, @vs_UserID
    FROM SCQBillingBases q WHERE q.BillingID = @vi_BillingID AND ISNULL(q.DiscAmount, 0) <> 0 AND q.DiscGLID IS NOT NULL;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingLeases q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), 'Lease charge', q.GLID, q.DeptID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.Amount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingLeases q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), @vs_UserID, @vs_UserID
    FROM SCQBillingLeases q WHERE q.BillingID = @vi_BillingID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingOverages q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), 'Overage charge', q.GLID, q.DeptID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.Amount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingOverages q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), @vs_UserID, @vs_UserID
    FROM SCQBillingOverages q WHERE q.BillingID = @vi_BillingID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingContractMiscCharges q2 WHERE q2.BillingID = q.BillingID AND q2.BillingContractMiscChargeID <= q.BillingContractMiscChargeID), q.Description, q.GLID, q.DeptID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.Amount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingContractMiscCharges q2 WHERE q2.BillingID = q.BillingID AND q2.BillingContractMiscChargeID <= q.BillingContractMiscChargeID), @vs_UserID, @vs_UserID
    FROM SCQBillingContractMiscCharges q WHERE q.BillingID = @vi_BillingID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingEquipmentMiscCharges q2 WHERE q2.BillingID = q.BillingID AND q2.BillingEquipmentMiscChargeID <= q.BillingEquipmentMiscChargeID), q.Description, q.GLID, q.DeptID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.Amount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingEquipmentMiscCharges q2 WHERE q2.BillingID = q.BillingID AND q2.BillingEquipmentMiscChargeID <= q.BillingEquipmentMiscChargeID), @vs_UserID, @vs_UserID
    FROM SCQBillingEquipmentMiscCharges q WHERE q.BillingID = @vi_BillingID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCQBillingContractOverageMinimumDistributions q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), 'Overage minimum', q.GLID, q.DeptID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.Amount, q.TaxFlagID, q.TaxFlag, q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCQBillingContractOverageMinimumDistributions q2 WHERE q2.BillingID = q.BillingID AND (q2.ContractDetailID < q.ContractDetailID OR (q2.ContractDetailID = q.ContractDetailID AND q2.DetailID <= q.DetailID))), @vs_UserID, @vs_UserID
    FROM SCQBillingContractOverageMinimumDistributions q WHERE q.BillingID = @vi_BillingID;
    EXEC SC_PostBilling @vi_InvoiceID = @vi_InvoiceID, @vs_UserID = @vs_UserID, @vd_Date = @vd_Date;
END
GO
