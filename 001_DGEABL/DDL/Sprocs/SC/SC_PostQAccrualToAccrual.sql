CREATE PROCEDURE SC_PostQAccrualToAccrual @vs_UserID varchar(50), @vi_AccrualID int, @vs_AccrualNumber varchar(15), @vd_Date datetime,
        @vi_DatePeriod int,
    @vi_Period int, @vs_Batch varchar(15) = NULL, @ri_AccrualID int OUTPUT, @vi_CustomerID int = NULL, @vs_Description varchar(255) = NULL,
    @vi_TransactionTypeID int = NULL
AS
BEGIN
    -- the queued accrual becomes a posted accrual under a new number
    IF NOT EXISTS (SELECT 1 FROM CoCounters WHERE TableName = 'SCAccruals' AND ColumnName = 'AccrualID')
        INSERT INTO CoCounters (TableName, ColumnName, Counter) SELECT 'SCAccruals', 'AccrualID', ISNULL(MAX(AccrualID), 0) FROM SCAccruals;
    EXEC Co_GetCounter @vs_TableName = 'SCAccruals', @vs_ColumnName = 'AccrualID', @vi_Counter = @ri_AccrualID OUTPUT;
    INSERT INTO SCAccruals (AccrualID, AccrualNumber, AdjustmentType, CustomerID, BillToID, Date, DatePeriod, Period, Description, TransactionTypeID,
        Total,
        Batch, CreatorID, UpdatorID)
    SELECT @ri_AccrualID, @vs_AccrualNumber, 0, ISNULL(@vi_CustomerID, CustomerID), BillToID, @vd_Date, @vi_DatePeriod, @vi_Period,
        ISNULL(@vs_Description, Description), @vi_TransactionTypeID, Total, @vs_Batch, @vs_UserID, @vs_UserID
    FROM SCQAccruals WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualContracts (AccrualID, ContractDetailID, ContractID, BaseFromDate, BaseToDate, NonAdjustedBaseLastAccrualDate,
        NonAdjustedBaseNextAccrualDate, NonAdjustedBaseAccrualStartDate, BaseCyclesAccrued, BaseAccrualCycleID, SumIndividualBaseRates, BaseAmount,
        DiscAmount, MGBaseAmount, LeaseAmount, InterestAmount, PrincipalAmount, LeasePostTermAmount, BranchID, DivisionID, BalanceSheetGroupID,
        JobID, SalesRepID, AccumulatedCopies, ExtendedTypeID, CreatorID, UpdatorID)
    SELECT @ri_AccrualID, ContractDetailID, ContractID, BaseFromDate, BaseToDate, NonAdjustedBaseLastAccrualDate, NonAdjustedBaseNextAccrualDate,
        NonAdjustedBaseAccrualStartDate, BaseCyclesAccrued, BaseAccrualCycleID, SumIndividualBaseRates, BaseAmount, DiscAmount, MGBaseAmount,
        LeaseAmount, InterestAmount, PrincipalAmount, LeasePostTermAmount, BranchID, DivisionID, BalanceSheetGroupID, JobID, SalesRepID,
        AccumulatedCopies, ExtendedTypeID, CreatorID, UpdatorID FROM SCQAccrualContracts WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualMeterGroups (AccrualID, ContractDetailID, MeterGroupDetailID, ContractMeterGroupID, DistCodeID, BaseFromDate, BaseToDate,
        OverageMethodID, ContractMeterGroup, ContractMeterGroupDescription, BaseAmount, AccruedCoveredCopies, CreatorID, UpdatorID)
    SELECT @ri_AccrualID, ContractDetailID, MeterGroupDetailID, ContractMeterGroupID, DistCodeID, BaseFromDate, BaseToDate, OverageMethodID,
        ContractMeterGroup, ContractMeterGroupDescription, BaseAmount, AccruedCoveredCopies, CreatorID,
        UpdatorID FROM SCQAccrualMeterGroups WHERE AccrualID = @vi_AccrualID;
    -- with its lines, bases, leases and cycles (the contracts' accrual dates were moved by the caller)
    INSERT INTO SCAccrualEquipments (
        AccrualID, ContractDetailID, EquipmentDetailID, EquipmentID, ItemID, LocationID, Description, SCContractDetailInstance, SCContractDetailID,
        ContractDetailTypeID, DistCodeID, BaseFromDate, BaseToDate, BillBaseFromDate, BillBaseToDate, BaseAmount, LeaseAmount, InterestAmount,
        PrincipalAmount, LeasePostTermAmount, BranchID, DivisionID, BalanceSheetGroupID, BaseAccrualTypeID, CreatorID, UpdatorID)
    SELECT
        @ri_AccrualID, ContractDetailID, EquipmentDetailID, EquipmentID, ItemID, LocationID, Description, SCContractDetailInstance,
        SCContractDetailID, ContractDetailTypeID, DistCodeID, BaseFromDate, BaseToDate, BillBaseFromDate, BillBaseToDate, BaseAmount, LeaseAmount,
        InterestAmount, PrincipalAmount, LeasePostTermAmount, BranchID, DivisionID, BalanceSheetGroupID, BaseAccrualTypeID, CreatorID, UpdatorID
    FROM SCQAccrualEquipments WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualBases (
        AccrualID, ContractDetailID, DetailID, BillingGLID, BillingDeptID, BillingDiscGLID, AccrualGLID, AccrualDeptID, AccrualDiscGLID,
        Distribution, Amount, DiscAmount, DistCodeID, BaseLevel, BranchID, DivisionID, BalanceSheetGroupID, CreatorID, UpdatorID)
    SELECT
        @ri_AccrualID, ContractDetailID, DetailID, BillingGLID, BillingDeptID, BillingDiscGLID, AccrualGLID, AccrualDeptID, AccrualDiscGLID,
        Distribution, Amount, DiscAmount, DistCodeID, BaseLevel, BranchID, DivisionID, BalanceSheetGroupID, CreatorID, UpdatorID
    FROM SCQAccrualBases WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualLeases (
        AccrualID, ContractDetailID, DetailID, BillingGLID, BillingDeptID, AccrualGLID, AccrualDeptID, Amount, BranchID, DivisionID,
        BalanceSheetGroupID, Distribution, DistCodeID, DistCodeDetailTypeID, CreatorID, UpdatorID)
    SELECT
        @ri_AccrualID, ContractDetailID, DetailID, BillingGLID, BillingDeptID, AccrualGLID, AccrualDeptID, Amount, BranchID, DivisionID,
        BalanceSheetGroupID, Distribution, DistCodeID, DistCodeDetailTypeID, CreatorID, UpdatorID
    FROM SCQAccrualLeases WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualContractBaseCycleCharges (
        AccrualID, ContractDetailID, CycleChargeDetailID, BaseAmount, NonAdjustedBaseAmount, BaseFromDate, BaseToDate, BaseRatePeriod,
        BaseRatePeriodType, AccumulatedCopies, CreatorID, UpdatorID)
    SELECT
        @ri_AccrualID, ContractDetailID, CycleChargeDetailID, BaseAmount, NonAdjustedBaseAmount, BaseFromDate, BaseToDate, BaseRatePeriod,
        BaseRatePeriodType, AccumulatedCopies, CreatorID, UpdatorID
    FROM SCQAccrualContractBaseCycleCharges WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualEquipmentBaseCycleCharges (
        AccrualID, ContractDetailID, EquipmentDetailID, CycleChargeDetailID, DistCodeDetailTypeID, BaseAmount, NonAdjustedBaseAmount, LeaseAmount,
        InterestAmount, PrincipalAmount, BaseFromDate, BaseToDate, Bill, BaseRatePeriod, BaseRatePeriodType, CreatorID, UpdatorID)
    SELECT
        @ri_AccrualID, ContractDetailID, EquipmentDetailID, CycleChargeDetailID, DistCodeDetailTypeID, BaseAmount, NonAdjustedBaseAmount,
        LeaseAmount, InterestAmount, PrincipalAmount, BaseFromDate, BaseToDate, Bill, BaseRatePeriod, BaseRatePeriodType, CreatorID, UpdatorID
    FROM SCQAccrualEquipmentBaseCycleCharges WHERE AccrualID = @vi_AccrualID;
    INSERT INTO SCAccrualMeterGroupBaseCycleCharges (
        AccrualID, ContractDetailID, AccrualMeterGroupID, CycleChargeDetailID, BaseFromDate, BaseToDate, AccruedCoveredCopies, BilledCoveredCopies,
        NonAdjustedBilledCoveredCopies, BaseAmount, BaseRatePerCopy, CreatorID, UpdatorID)
    SELECT
        @ri_AccrualID, ContractDetailID, AccrualMeterGroupID, CycleChargeDetailID, BaseFromDate, BaseToDate, AccruedCoveredCopies,
        BilledCoveredCopies, NonAdjustedBilledCoveredCopies, BaseAmount, BaseRatePerCopy, CreatorID, UpdatorID
    FROM SCQAccrualMeterGroupBaseCycleCharges WHERE AccrualID = @vi_AccrualID;
    EXEC SC_PostAccrual @vi_AccrualID = @ri_AccrualID, @vi_VoidID = NULL, @vs_AccrualNumber = @vs_AccrualNumber, @vi_CustomerID = @vi_CustomerID,
        @vd_Date = @vd_Date, @vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period, @vs_Description = @vs_Description, @vs_UserID = @vs_UserID,
        @vb_AdjustmentType = 0, @vi_TransactionTypeID = @vi_TransactionTypeID;
END
GO
