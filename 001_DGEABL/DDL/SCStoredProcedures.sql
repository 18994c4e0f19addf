CREATE PROCEDURE SC_ContractMeterGroup_Insert @vi_ContractMeterGroupID int OUTPUT, @vi_ContractMeterGroup varchar(255) = NULL,
        @vs_Description varchar(255) = NULL, @vi_ContractID int = NULL, @vi_CoveredCopies float = NULL, @vi_CreditRate float = NULL,
        @vb_ApplyToExpiration bit = NULL, @vi_OverageTypeID int = NULL, @vi_BaseDistributionCodeID int = NULL,
        @vd_BilledCoveredCopiesBalanceAdjustment float = NULL, @vd_NextCoveredCopies float = NULL, @vdt_NextCoveredCopiesDate datetime = NULL,
        @vi_CoveredCopiesPer int = NULL, @vb_BillMeterGroupBaseAmount bit = NULL, @vd_BaseRatePerCopy float = NULL,
        @vi_RoundBaseAmountDigits int = NULL, @vi_OverageMethodID int = NULL, @vb_UseOverages bit = NULL,
        @vb_OvgRateScheduleIsRenewalType bit = NULL, @vdt_OvgRateScheduleStartDate datetime = NULL, @vdt_OvgRateScheduleStartDateType int = NULL,
        @vdt_NextOvgIncreaseDate datetime = NULL, @vdt_NextOvgScheduleDetailID int = NULL, @vb_BaseRateScheduleIsRenewalType bit = NULL,
        @vdt_BaseRateScheduleStartDate datetime = NULL, @vdt_BaseRateScheduleStartDateType int = NULL, @vdt_NextBaseIncreaseDate datetime = NULL,
        @vdt_NextBaseScheduleDetailID int = NULL, @vi_MeterCount int = NULL, @vs_UpdatorID varchar(255) = NULL,
        @vdt_OverageNextBillingDate datetime = NULL, @vdt_OverageLastBillingDate datetime = NULL, @vdt_OverageBilledThruDateInitial datetime = NULL,
        @vi_OverageBillingCycleID int = NULL, @vb_ApplyToMinimumBilling bit = NULL
AS
BEGIN
    INSERT INTO SCContractMeterGroups (ContractMeterGroup, Description, ContractID, CoveredCopies, CreditRate, ApplyToExpiration, OverageTypeID,
        BaseDistributionCodeID, BilledCoveredCopiesBalanceAdjustment, NextCoveredCopies, NextCoveredCopiesDate, CoveredCopiesPer,
        BillMeterGroupBaseAmount, BaseRatePerCopy, RoundBaseAmountDigits, OverageMethodID, UseOverages, OvgRateScheduleIsRenewalType,
        OvgRateScheduleStartDate, OvgRateScheduleStartDateType, NextOvgIncreaseDate, NextOvgScheduleDetailID, BaseRateScheduleIsRenewalType,
        BaseRateScheduleStartDate, BaseRateScheduleStartDateType, NextBaseIncreaseDate, NextBaseScheduleDetailID, MeterCount, OverageNextBillingDate,
        OverageLastBillingDate, OverageBilledThruDateInitial, OverageBillingCycleID, ApplyToMinimumBilling, CreatorID, UpdatorID, CreateDate,
        LastUpdate)
    VALUES (@vi_ContractMeterGroup, @vs_Description, @vi_ContractID, @vi_CoveredCopies, @vi_CreditRate, @vb_ApplyToExpiration, @vi_OverageTypeID,
        @vi_BaseDistributionCodeID, @vd_BilledCoveredCopiesBalanceAdjustment, @vd_NextCoveredCopies, @vdt_NextCoveredCopiesDate,
        @vi_CoveredCopiesPer, @vb_BillMeterGroupBaseAmount, @vd_BaseRatePerCopy, @vi_RoundBaseAmountDigits, @vi_OverageMethodID, @vb_UseOverages,
        @vb_OvgRateScheduleIsRenewalType, @vdt_OvgRateScheduleStartDate, @vdt_OvgRateScheduleStartDateType, @vdt_NextOvgIncreaseDate,
        @vdt_NextOvgScheduleDetailID, @vb_BaseRateScheduleIsRenewalType, @vdt_BaseRateScheduleStartDate, @vdt_BaseRateScheduleStartDateType,
        @vdt_NextBaseIncreaseDate, @vdt_NextBaseScheduleDetailID, @vi_MeterCount, @vdt_OverageNextBillingDate, @vdt_OverageLastBillingDate,
        @vdt_OverageBilledThruDateInitial, @vi_OverageBillingCycleID, @vb_ApplyToMinimumBilling, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_ContractMeterGroupID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE SC_ContractMeterGroup_Update @vi_ContractMeterGroupID int = NULL, @vi_ContractMeterGroup varchar(255) = NULL,
        @vs_Description varchar(255) = NULL, @vi_ContractID int = NULL, @vi_CoveredCopies float = NULL, @vi_CreditRate float = NULL,
        @vb_ApplyToExpiration bit = NULL, @vi_OverageTypeID int = NULL, @vi_BaseDistributionCodeID int = NULL,
        @vd_BilledCoveredCopiesBalanceAdjustment float = NULL, @vb_BilledCoveredCopiesBalanceAdjustmentChanged bit = NULL,
        @vd_NextCoveredCopies float = NULL, @vdt_NextCoveredCopiesDate datetime = NULL, @vi_CoveredCopiesPer int = NULL,
        @vb_BillMeterGroupBaseAmount bit = NULL, @vd_BaseRatePerCopy float = NULL, @vi_RoundBaseAmountDigits int = NULL,
        @vi_OverageMethodID int = NULL, @vb_UseOverages bit = NULL, @vb_OvgRateScheduleIsRenewalType bit = NULL,
        @vdt_OvgRateScheduleStartDate datetime = NULL, @vdt_OvgRateScheduleStartDateType int = NULL, @vdt_NextOvgIncreaseDate datetime = NULL,
        @vdt_NextOvgScheduleDetailID int = NULL, @vb_BaseRateScheduleIsRenewalType bit = NULL, @vdt_BaseRateScheduleStartDate datetime = NULL,
        @vdt_BaseRateScheduleStartDateType int = NULL, @vdt_NextBaseIncreaseDate datetime = NULL, @vdt_NextBaseScheduleDetailID int = NULL,
        @vi_MeterCount int = NULL, @vs_UpdatorID varchar(255) = NULL, @vdt_OverageNextBillingDate datetime = NULL,
        @vdt_OverageLastBillingDate datetime = NULL, @vdt_OverageBilledThruDateInitial datetime = NULL, @vi_OverageBillingCycleID int = NULL,
        @vb_ApplyToMinimumBilling bit = NULL
AS
BEGIN
    UPDATE SCContractMeterGroups SET ContractMeterGroup = @vi_ContractMeterGroup, Description = @vs_Description, ContractID = @vi_ContractID,
        CoveredCopies = @vi_CoveredCopies, CreditRate = @vi_CreditRate, ApplyToExpiration = @vb_ApplyToExpiration, OverageTypeID = @vi_OverageTypeID,
        BaseDistributionCodeID = @vi_BaseDistributionCodeID, BilledCoveredCopiesBalanceAdjustment = @vd_BilledCoveredCopiesBalanceAdjustment,
        NextCoveredCopies = @vd_NextCoveredCopies, NextCoveredCopiesDate = @vdt_NextCoveredCopiesDate, CoveredCopiesPer = @vi_CoveredCopiesPer,
        BillMeterGroupBaseAmount = @vb_BillMeterGroupBaseAmount, BaseRatePerCopy = @vd_BaseRatePerCopy,
        RoundBaseAmountDigits = @vi_RoundBaseAmountDigits, OverageMethodID = @vi_OverageMethodID, UseOverages = @vb_UseOverages,
        OvgRateScheduleIsRenewalType = @vb_OvgRateScheduleIsRenewalType, OvgRateScheduleStartDate = @vdt_OvgRateScheduleStartDate,
        OvgRateScheduleStartDateType = @vdt_OvgRateScheduleStartDateType, NextOvgIncreaseDate = @vdt_NextOvgIncreaseDate,
        NextOvgScheduleDetailID = @vdt_NextOvgScheduleDetailID, BaseRateScheduleIsRenewalType = @vb_BaseRateScheduleIsRenewalType,
        BaseRateScheduleStartDate = @vdt_BaseRateScheduleStartDate, BaseRateScheduleStartDateType = @vdt_BaseRateScheduleStartDateType,
        NextBaseIncreaseDate = @vdt_NextBaseIncreaseDate, NextBaseScheduleDetailID = @vdt_NextBaseScheduleDetailID, MeterCount = @vi_MeterCount,
        OverageNextBillingDate = @vdt_OverageNextBillingDate, OverageLastBillingDate = @vdt_OverageLastBillingDate,
        OverageBilledThruDateInitial = @vdt_OverageBilledThruDateInitial, OverageBillingCycleID = @vi_OverageBillingCycleID,
        ApplyToMinimumBilling = @vb_ApplyToMinimumBilling, UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE ContractMeterGroupID = @vi_ContractMeterGroupID;
END
GO
CREATE PROCEDURE SC_SaveEquipmentCondition @SCEquipmentConditionID int OUTPUT, @vi_SCEquipmentConditionID int = NULL, @vs_Name varchar(50),
    @vs_Description varchar(255), @vb_Active bit
AS
BEGIN
    IF @vi_SCEquipmentConditionID IS NULL OR NOT EXISTS (SELECT 1 FROM SCEquipmentConditions WHERE SCEquipmentConditionID = @vi_SCEquipmentConditionID)
    BEGIN
        INSERT INTO SCEquipmentConditions (ConditionName, Description, IsActive) VALUES (@vs_Name, @vs_Description, @vb_Active);
        SET @SCEquipmentConditionID = SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE SCEquipmentConditions SET ConditionName = @vs_Name, Description = @vs_Description, IsActive = @vb_Active
        WHERE SCEquipmentConditionID = @vi_SCEquipmentConditionID;
        SET @SCEquipmentConditionID = @vi_SCEquipmentConditionID;
    END
END
GO
CREATE PROCEDURE SC_SaveSubComponent @vi_Identity int = NULL OUTPUT, @vi_lSubcomponentID int = NULL, @vi_lParentEquipmentID int = NULL,
    @vi_lChildEquipmentID int = NULL, @vi_lChildItemID int = NULL, @vi_lQuantity int = 0, @vi_lChangeQuantity int = 0, @vi_bPermanent bit = 0,
    @vs_SerialNumber varchar(30) = NULL, @vi_bConsumed bit = 0, @vi_cCost money = 0, @vi_bDeleted bit = 0
AS
BEGIN
    IF @vi_bDeleted = 1
    BEGIN
        DELETE FROM SCEquipmentSubcomponents WHERE SubcomponentID = @vi_lSubcomponentID;
        UPDATE SCEquipments SET ParentID = NULL WHERE EquipmentID = @vi_lChildEquipmentID;
        SET @vi_Identity = @vi_lSubcomponentID;
        RETURN @vi_Identity;
    END
    IF @vi_lSubcomponentID IS NULL OR NOT EXISTS (SELECT 1 FROM SCEquipmentSubcomponents WHERE SubcomponentID = @vi_lSubcomponentID)
    BEGIN
        INSERT INTO SCEquipmentSubcomponents (ParentEquipmentID, ChildEquipmentID, ChildItemID, Quantity, Permanent, SerialNumber, Consumed, Cost)
        VALUES (@vi_lParentEquipmentID, @vi_lChildEquipmentID, @vi_lChildItemID, @vi_lQuantity, @vi_bPermanent, @vs_SerialNumber, @vi_bConsumed, @vi_cCost);
        SET @vi_Identity = SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE SCEquipmentSubcomponents SET ParentEquipmentID = @vi_lParentEquipmentID, ChildEquipmentID = @vi_lChildEquipmentID,
            ChildItemID = @vi_lChildItemID, Quantity = @vi_lQuantity, Permanent = @vi_bPermanent, SerialNumber = @vs_SerialNumber,
            Consumed = @vi_bConsumed, Cost = @vi_cCost
        WHERE SubcomponentID = @vi_lSubcomponentID;
        SET @vi_Identity = @vi_lSubcomponentID;
    END
    -- an attached equipment belongs to its host
    UPDATE SCEquipments SET ParentID = @vi_lParentEquipmentID WHERE EquipmentID = @vi_lChildEquipmentID;
    RETURN @vi_Identity;
END
GO
CREATE PROCEDURE SC_GetSubComponents @vi_lParentEquipmentID int
AS
BEGIN
    SELECT s.SubcomponentID, s.ChildEquipmentID, ISNULL(s.ChildItemID, e.ItemID) AS ChildItemID, ISNULL(e.EquipmentNumber, '') AS EquipmentNumber,
        ISNULL(i.Item, '') AS Item, ISNULL(i.Description, '') AS Description, ISNULL(ma.Make, '') AS Make, ISNULL(mo.Model, '') AS Model,
        ISNULL(s.SerialNumber, e.SerialNumber) AS SerialNumber, s.Quantity, ISNULL(s.Permanent, 0) AS Permanent, ISNULL(i.Serialized, 0) AS Serialized,
        i.InventoryCodeID, ISNULL(s.Consumed, 0) AS Consumed, ISNULL(s.Cost, 0) AS Cost, e.SerialNumberID AS SerialID, e.AssetID,
        p.EquipmentNumber AS ParentEquipmentNumber
    FROM SCEquipmentSubcomponents s
        LEFT JOIN SCEquipments e ON e.EquipmentID = s.ChildEquipmentID
        LEFT JOIN ICItems i ON i.ItemID = ISNULL(s.ChildItemID, e.ItemID)
        LEFT JOIN ICModels mo ON mo.ModelID = i.ModelID
        LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
        LEFT JOIN SCEquipments p ON p.EquipmentID = s.ParentEquipmentID
    WHERE s.ParentEquipmentID = @vi_lParentEquipmentID
    ORDER BY s.SubcomponentID;
END
GO
CREATE PROCEDURE SC_ContractOverageTypes_Load @vi_ContractOverageTypeID int
AS
BEGIN
    SELECT * FROM SCContractOverageTypes WHERE ContractOverageTypeID = @vi_ContractOverageTypeID;
END
GO
CREATE PROCEDURE SC_ContractOverageTypes_Insert @vi_ContractOverageTypeID int OUTPUT, @vi_ContractOverageType varchar(16), @vs_Description varchar(64),
    @vb_Active bit, @vs_UpdatorID varchar(50), @vb_IsCustomDistributionCode bit = 0
AS
BEGIN
    INSERT INTO SCContractOverageTypes (ContractOverageType, Description, Active, IsCustomDistributionCode, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_ContractOverageType, @vs_Description, @vb_Active, @vb_IsCustomDistributionCode, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_ContractOverageTypeID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE SC_ContractOverageTypes_Update @vi_ContractOverageTypeID int, @vi_ContractOverageType varchar(16), @vs_Description varchar(64),
    @vb_Active bit, @vs_UpdatorID varchar(50), @vb_IsCustomDistributionCode bit = NULL
AS
BEGIN
    UPDATE SCContractOverageTypes SET ContractOverageType = @vi_ContractOverageType, Description = @vs_Description, Active = @vb_Active,
        IsCustomDistributionCode = ISNULL(@vb_IsCustomDistributionCode, IsCustomDistributionCode), UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE ContractOverageTypeID = @vi_ContractOverageTypeID;
END
GO
CREATE PROCEDURE SC_ContractOverageTypes_Delete @vi_ContractOverageTypeID int
AS
BEGIN
    DELETE FROM SCContractOverageTypeDetails WHERE ContractOverageTypeID = @vi_ContractOverageTypeID;
    DELETE FROM SCContractOverageTypes WHERE ContractOverageTypeID = @vi_ContractOverageTypeID;
END
GO
CREATE PROCEDURE SC_ContractOverageTypeDetails_Load @vi_ContractOverageTypeID int
AS
BEGIN
    SELECT d.ContractOverageTypeDetailID, d.Description, d.BillingGLID, a.AccountNumber, a.AccountName, d.BillingDeptID, dp.DeptNumber, dp.DeptName,
        d.Distribution, d.DistributionMethodID, d.TaxFlagID, d.TaxFlag, d.BillingBranchID, b.BranchNumber, b.BranchName, d.BillingDivisionID,
        dv.DivisionName AS BillingDivisionName, dv.DivisionNumber AS BillingDivisionNumber
    FROM SCContractOverageTypeDetails d
        LEFT JOIN GLAccounts a ON a.AccountID = d.BillingGLID
        LEFT JOIN GLDepts dp ON dp.DeptID = d.BillingDeptID
        LEFT JOIN GLBranches b ON b.BranchID = d.BillingBranchID
        LEFT JOIN GLDivisions dv ON dv.DivisionID = d.BillingDivisionID
    WHERE d.ContractOverageTypeID = @vi_ContractOverageTypeID
    ORDER BY d.ContractOverageTypeDetailID;
END
GO
CREATE PROCEDURE SC_ContractOverageTypeDetails_Insert @vi_ContractOverageTypeDetailID int, @vi_ContractOverageTypeID int, @vs_Description varchar(64),
    @vi_BillingGLID int, @vi_BillingDeptID int = NULL, @vf_Distribution float, @vi_DistributionMethodID int, @vi_TaxFlagID int, @vi_TaxFlag int,
    @vs_UpdatorID varchar(50), @vi_BillingBranchID int = NULL, @vi_BillingDivisionID int = NULL
AS
BEGIN
    INSERT INTO SCContractOverageTypeDetails (ContractOverageTypeDetailID, ContractOverageTypeID, Description, BillingGLID, BillingDeptID,
        Distribution, DistributionMethodID, TaxFlagID, TaxFlag, BillingBranchID, BillingDivisionID, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_ContractOverageTypeDetailID, @vi_ContractOverageTypeID, @vs_Description, @vi_BillingGLID, @vi_BillingDeptID, @vf_Distribution,
        @vi_DistributionMethodID, @vi_TaxFlagID, @vi_TaxFlag, @vi_BillingBranchID, @vi_BillingDivisionID, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
END
GO
CREATE PROCEDURE SC_ContractOverageTypeDetails_Delete @vi_ContractOverageTypeID int, @vi_ContractOverageTypeDetailID int = -1
AS
BEGIN
    DELETE FROM SCContractOverageTypeDetails WHERE ContractOverageTypeID = @vi_ContractOverageTypeID
        AND (ISNULL(@vi_ContractOverageTypeDetailID, -1) = -1 OR ContractOverageTypeDetailID = @vi_ContractOverageTypeDetailID);
END
GO
CREATE PROCEDURE SC_ContractMeterGroup_Delete @vi_ContractMeterGroupID int
AS
BEGIN
    UPDATE SCContractDetailMeters SET ContractMeterGroupID = NULL WHERE ContractMeterGroupID = @vi_ContractMeterGroupID;
    DELETE FROM SCContractMeterGroupOverages WHERE ContractMeterGroupID = @vi_ContractMeterGroupID;
    DELETE FROM SCContractMeterGroups WHERE ContractMeterGroupID = @vi_ContractMeterGroupID;
END
GO
CREATE PROCEDURE SC_ContractMeterGroupOverages_Insert @vi_ContractMeterGroupID int, @vi_OverageDetailID int, @vd_Rate float, @vi_RangeEnding float,
    @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO SCContractMeterGroupOverages (ContractMeterGroupID, OverageDetailID, Rate, RangeEnding, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_ContractMeterGroupID, @vi_OverageDetailID, @vd_Rate, @vi_RangeEnding, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
END
GO
CREATE PROCEDURE SC_ContractMeterGroupOverages_Delete @vi_ContractMeterGroupID int, @vi_OverageDetailID int = NULL
AS
BEGIN
    DELETE FROM SCContractMeterGroupOverages WHERE ContractMeterGroupID = @vi_ContractMeterGroupID
        AND (ISNULL(@vi_OverageDetailID, -1) <= 0 OR OverageDetailID = @vi_OverageDetailID);
END
GO
CREATE PROCEDURE SC_ContractDetailGroupMeters_Update @vi_ContractDetailID int, @vi_ContractMeterGroupID int = NULL, @vi_MeterID int, @vi_EquipmentID int,
    @vi_ExpectedMonthlyVolume float = 0, @vd_StartCoveredCopies float = 0, @vd_ProrateStartAutoCalculate bit = 0, @vd_ProrateStartCoveredCopies float = 0,
    @vd_EndCoveredCopies float = 0, @vd_ProrateEndAutoCalculate bit = 0, @vd_ProrateEndCoveredCopies float = 0,
    @vd_BilledCoveredCopiesBalanceAdjustment float = 0, @vb_BilledCoveredCopiesBalanceAdjustmentChanged bit = 0,
    @vb_StartCoveredCopiesHasBeenSet bit = 0, @vb_EndCoveredCopiesHasBeenSet bit = 0, @vb_Active bit = 1, @vs_CreatorID varchar(50) = NULL
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM SCContractDetailMeters WHERE ContractDetailID = @vi_ContractDetailID AND MeterID = @vi_MeterID)
    BEGIN
        INSERT INTO SCContractDetailMeters (ContractDetailID, ContractID, MeterID, EquipmentID, CreatorID, CreateDate)
        SELECT @vi_ContractDetailID, ContractID, @vi_MeterID, @vi_EquipmentID, @vs_CreatorID, GETDATE()
        FROM SCContractDetails WHERE ContractDetailID = @vi_ContractDetailID;
    END
    UPDATE SCContractDetailMeters SET ContractMeterGroupID = @vi_ContractMeterGroupID, EquipmentID = @vi_EquipmentID,
        ExpectedMonthlyVolume = @vi_ExpectedMonthlyVolume, StartCoveredCopies = @vd_StartCoveredCopies,
        ProrateStartAutoCalculate = @vd_ProrateStartAutoCalculate, ProrateStartCoveredCopies = @vd_ProrateStartCoveredCopies,
        EndCoveredCopies = @vd_EndCoveredCopies, ProrateEndAutoCalculate = @vd_ProrateEndAutoCalculate,
        ProrateEndCoveredCopies = @vd_ProrateEndCoveredCopies,
        BilledCoveredCopiesBalanceAdjustment = @vd_BilledCoveredCopiesBalanceAdjustment,
        BilledCoveredCopiesBalance = CASE WHEN @vb_BilledCoveredCopiesBalanceAdjustmentChanged = 1
            THEN ISNULL(BilledCoveredCopiesBalance, 0) - ISNULL(BilledCoveredCopiesBalanceAdjustment, 0) + @vd_BilledCoveredCopiesBalanceAdjustment
            ELSE BilledCoveredCopiesBalance END,
        StartCoveredCopiesHasBeenSet = @vb_StartCoveredCopiesHasBeenSet, EndCoveredCopiesHasBeenSet = @vb_EndCoveredCopiesHasBeenSet,
        Active = @vb_Active, UpdatorID = @vs_CreatorID, LastUpdate = GETDATE()
    WHERE ContractDetailID = @vi_ContractDetailID AND MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE SC_ContractDetailGroupMeters_Remove @vi_ContractMeterGroupID int, @vi_MeterID int
AS
BEGIN
    UPDATE SCContractDetailMeters SET ContractMeterGroupID = NULL WHERE ContractMeterGroupID = @vi_ContractMeterGroupID AND MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE SC_ContractDetailMeters_Delete @vi_ContractDetailID int, @vi_MeterID int
AS
BEGIN
    DELETE FROM SCContractDetailMeters WHERE ContractDetailID = @vi_ContractDetailID AND MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE SC_EquipmentHistory_InsertEz @vi_EquipmentID int, @vd_Date datetime, @vs_Description varchar(250) = NULL, @vs_Remarks varchar(1024) = NULL,
    @vs_UserID varchar(50) = NULL, @vi_EntryTypeID int = NULL, @vi_TransTypeID int = NULL, @vs_TransRef varchar(64) = NULL, @vi_TransID int = NULL,
    @vi_Period int = NULL
AS
BEGIN
    INSERT INTO SCEquipmentHistory (EquipmentID, Date, HistoryDescription, Remarks, EntryTypeID, TransactionTypeID, Reference, ReferenceID, Period, Manual,
        CreatorID, CreateDate)
    VALUES (@vi_EquipmentID, ISNULL(@vd_Date, GETDATE()), @vs_Description, @vs_Remarks, NULLIF(@vi_EntryTypeID, 0), @vi_TransTypeID, @vs_TransRef,
        @vi_TransID, @vi_Period, 0, @vs_UserID, GETDATE());
END
GO
CREATE PROCEDURE SC_IsTechQualified @vi_TechID int, @vi_ModelID int, @vi_CallTypeID int, @rb_Qualified bit OUTPUT
AS
BEGIN
    -- a technician with no qualification codes is not restricted
    SET @rb_Qualified = 1;
    IF EXISTS (SELECT 1 FROM SCTechnicianQualifications WHERE TechnicianID = @vi_TechID)
    BEGIN
        SET @rb_Qualified = 0;
        IF EXISTS (SELECT 1 FROM SCTechnicianQualifications tq
                INNER JOIN SCQualificationCodes q ON q.QualificationCodeID = tq.QualificationCodeID AND ISNULL(q.Active, 1) = 1
            WHERE tq.TechnicianID = @vi_TechID
                AND (q.AllModels = 1 OR EXISTS (SELECT 1 FROM SCQualificationCodeModelDetails m WHERE m.QualificationCodeID = q.QualificationCodeID
                    AND m.ModelID = @vi_ModelID AND (m.CallTypeID IS NULL OR m.CallTypeID = @vi_CallTypeID)))
                AND (q.AllCallTypes = 1 OR EXISTS (SELECT 1 FROM SCQualificationCodeCallTypeDetails c WHERE c.QualificationCodeID = q.QualificationCodeID
                    AND c.CallTypeID = @vi_CallTypeID)))
            SET @rb_Qualified = 1;
    END
END
GO
CREATE PROCEDURE SC_GetSLACode @vi_ContractDetailID int = NULL, @vi_ContractID int = NULL, @vi_EquipmentID int = NULL, @vi_LocationID int = NULL,
    @vi_CustomerID int = NULL, @vi_BranchID int = NULL, @SLACodeID int OUTPUT, @ResponseTime int OUTPUT, @ServiceHourCodeID int OUTPUT
AS
BEGIN
    -- the most specific level that names a service level wins: contract line, contract, equipment, location, customer, branch
    SET @SLACodeID = NULL;
    IF ISNULL(@vi_ContractDetailID, 0) > 0 SELECT @SLACodeID = SLACodeID FROM SCContractDetails WHERE ContractDetailID = @vi_ContractDetailID;
    IF @SLACodeID IS NULL AND ISNULL(@vi_ContractID, 0) > 0 SELECT @SLACodeID = SLACodeID FROM SCContracts WHERE ContractID = @vi_ContractID;
    IF @SLACodeID IS NULL AND ISNULL(@vi_EquipmentID, 0) > 0 SELECT @SLACodeID = SLACodeID FROM SCEquipments WHERE EquipmentID = @vi_EquipmentID;
    IF @SLACodeID IS NULL AND ISNULL(@vi_LocationID, 0) > 0 SELECT @SLACodeID = SLACodeID FROM ARCustomers WHERE CustomerID = @vi_LocationID;
    IF @SLACodeID IS NULL AND ISNULL(@vi_CustomerID, 0) > 0 SELECT @SLACodeID = SLACodeID FROM ARCustomers WHERE CustomerID = @vi_CustomerID;
    IF @SLACodeID IS NULL AND ISNULL(@vi_BranchID, 0) > 0 SELECT @SLACodeID = SLACodeID FROM GLBranches WHERE BranchID = @vi_BranchID;
    SET @ResponseTime = 0;
    SET @ServiceHourCodeID = NULL;
    IF @SLACodeID IS NOT NULL
        SELECT @ResponseTime = ISNULL(ResponseTime, 0), @ServiceHourCodeID = ServiceHourCodeID FROM SCSLACodes WHERE SLACodeID = @SLACodeID;
    IF @ServiceHourCodeID IS NULL AND ISNULL(@vi_ContractID, 0) > 0
        SELECT @ServiceHourCodeID = ServiceHourCodeID FROM SCContracts WHERE ContractID = @vi_ContractID;
END
GO
CREATE PROCEDURE SC_CalcInitialCallPriority @vi_EquipmentID int = NULL, @vi_ItemID int = NULL, @vi_CallTypeID int = NULL, @vi_PriorityID int OUTPUT
AS
BEGIN
    -- equipment first, then the model of the item, then the call type, then the lowest ranked priority
    SET @vi_PriorityID = NULL;
    IF ISNULL(@vi_EquipmentID, 0) > 0 SELECT @vi_PriorityID = PriorityID FROM SCEquipments WHERE EquipmentID = @vi_EquipmentID;
    IF @vi_PriorityID IS NULL AND ISNULL(@vi_ItemID, 0) > 0
        SELECT @vi_PriorityID = m.PriorityID FROM ICItems i INNER JOIN ICModels m ON m.ModelID = i.ModelID WHERE i.ItemID = @vi_ItemID;
    IF @vi_PriorityID IS NULL AND ISNULL(@vi_CallTypeID, 0) > 0 SELECT @vi_PriorityID = PriorityID FROM SCCallTypes WHERE CallTypeID = @vi_CallTypeID;
    IF @vi_PriorityID IS NULL SET @vi_PriorityID = (SELECT TOP 1 PriorityID FROM SCPriorities WHERE ISNULL(Active, 1) = 1 ORDER BY Rank DESC, PriorityID);
END
GO
CREATE PROCEDURE SC_IsCallBackCallAlert @vb_IsCallBack bit OUTPUT, @vb_IsCallAlert bit OUTPUT, @vi_CallBackCallID int OUTPUT, @vi_EquipID int,
    @vd_CallDate datetime, @vi_CallTypeID int = NULL, @vi_CallID int = NULL
AS
BEGIN
    DECLARE @CBDays int;
    DECLARE @CADays int;
    DECLARE @CACalls int;
    SET @vb_IsCallBack = 0;
    SET @vb_IsCallAlert = 0;
    SET @vi_CallBackCallID = -1;
    -- the equipment's own limits when it says so, else those of its model
    SELECT @CBDays = CASE WHEN e.UseModelCBCAParams = 0 THEN e.CBNoDays ELSE m.CBNoDays END,
        @CADays = CASE WHEN e.UseModelCBCAParams = 0 THEN e.CANoDays ELSE m.CANoDays END,
        @CACalls = CASE WHEN e.UseModelCBCAParams = 0 THEN e.CANoCalls ELSE m.CANoCalls END
    FROM SCEquipments e LEFT JOIN ICModels m ON m.ModelID = e.ModelID
    WHERE e.EquipmentID = @vi_EquipID;
    IF ISNULL(@CBDays, 0) > 0
    BEGIN
        SET @vi_CallBackCallID = ISNULL((SELECT TOP 1 CallID FROM SCCalls WHERE EquipmentID = @vi_EquipID AND CallID <> ISNULL(@vi_CallID, 0)
            AND Status <> 'X' AND Date < @vd_CallDate AND Date >= DATEADD(day, -@CBDays, @vd_CallDate) ORDER BY Date DESC), -1);
        IF @vi_CallBackCallID > 0 SET @vb_IsCallBack = 1;
    END
    IF ISNULL(@CADays, 0) > 0 AND ISNULL(@CACalls, 0) > 0
    BEGIN
        IF (SELECT COUNT(*) FROM SCCalls WHERE EquipmentID = @vi_EquipID AND CallID <> ISNULL(@vi_CallID, 0) AND Status <> 'X'
                AND Date <= @vd_CallDate AND Date >= DATEADD(day, -@CADays, @vd_CallDate)) + 1 >= @CACalls
            SET @vb_IsCallAlert = 1;
    END
END
GO
CREATE PROCEDURE SC_ReactivateCall @vi_CallID int
AS
BEGIN
    -- a completed call goes back to its dispatched or pending state
    UPDATE SCCalls SET Status = CASE WHEN EXISTS (SELECT 1 FROM SCDispatches d WHERE d.CallID = @vi_CallID) THEN 'D' ELSE 'P' END, CloseDate = NULL
    WHERE CallID = @vi_CallID;
    UPDATE SCCallTechnicians SET CloseDate = NULL WHERE CallID = @vi_CallID;
END
GO
CREATE PROCEDURE SC_GetCallInfo @v_iIndex int, @v_iWorkOrderID int = NULL, @v_iCustomerID int = NULL, @v_iBillGroupID int = NULL,
    @v_iEquipmentID int = NULL, @v_iItemID int = NULL, @v_iLocationID int = NULL
AS
BEGIN
    -- 2: what a new call takes from its equipment (or item at a location) and the location; 3: what it takes from its customer;
    -- 0 and 5: the calls of a work order; 1: its calls still to dispatch; 4: the calls billed in a report bill group
    IF @v_iIndex IN (2, 3)
    BEGIN
        SELECT ISNULL(e.BillToID, ISNULL(l.BillToID, l.CustomerID)) AS BillToID, e.BillCodeID, '' AS PONumber, ISNULL(e.BranchID, l.BranchID) AS BranchID,
            l.CustomerID AS LocationID, l.CustomerName AS LocationName, l.CustomerNumber AS LocationNumber, l.Attn AS AddressAttn,
            ISNULL(e.Address, l.Address) AS AddressStreet, ISNULL(e.City, l.City) AS AddressCity, ISNULL(e.State, l.State) AS AddressState,
            ISNULL(e.Zip, l.Zip) AS AddressZip, ISNULL(e.Country, l.Country) AS AddressCountry, e.Address AS CurrentEquipAddressStreet,
            e.City AS CurrentEquipAddressCity, e.State AS CurrentEquipAddressState, e.Zip AS CurrentEquipAddressZip, e.Country AS CurrentEquipAddressCountry,
            l.TimeZoneCodeID AS LocationTimeZoneCodeID, l.TaxCodeID AS LocationTaxCodeID, l.TaxExemptCodeID AS LocationTaxExemptCodeID,
            ISNULL(l.Taxable, 0) AS LocationTaxable, e.BillCodeID AS EquipBillCodeID, e.BranchID AS EquipBranchID, l.TimeZoneCodeID AS EquipTimeZoneCodeID,
            e.OnSiteWarehouseID AS EquipOnSiteWarehouseID, e.TechnicianID, ISNULL(e.ModelID, i.ModelID) AS ModelID, ma.Make AS EquipMake,
            mo.Model AS EquipModel, lc.Date AS LastCallDate, ISNULL(lct.CallType, '') AS LastCallType, i.Item, e.SerialNumber AS EquipSerialNumber,
            e.EquipmentNumber AS EquipNumber, i.Description AS EquipItemDescription, e.Remarks AS EquipRemarks, e.Location AS EquipLocation,
            e.EquipmentContactID AS EquipContactID, e.Contact AS EquipContact, ISNULL(e.ContactPhone, l.Phone1) AS EquipContactPhone,
            e.ContactFax AS EquipContactFax, NULL AS EquipContactEmail, rg.ReadingDate AS EquipLastReadingMeterDate, r.Display AS EquipLastReadingMeter,
            NULL AS EquipLastServiceMeterDate, NULL AS EquipLastServiceMeter, e.WarrantyDate AS EquipWarrantyDate, NULL AS EquipWarrantyMeter,
            e.PMDateDue AS EquipPMDateDue, NULL AS EquipPMMeterDue, ISNULL(e.RequireMeteronServiceCalls, 0) AS EquipRequireMeterReading,
            e.OfficeOpen AS EquipOfficeOpen, e.OfficeClose AS EquipOfficeClose
        FROM ARCustomers l
            LEFT JOIN SCEquipments e ON @v_iIndex = 2 AND e.EquipmentID = @v_iEquipmentID
            LEFT JOIN ICItems i ON i.ItemID = ISNULL(e.ItemID, @v_iItemID)
            LEFT JOIN ICModels mo ON mo.ModelID = ISNULL(e.ModelID, i.ModelID)
            LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
            LEFT JOIN MTMeterReadings r ON r.MeterReadingID = e.MostRecentDefaultMeterReadingID
            LEFT JOIN MTMeterReadingGroups rg ON rg.MeterReadingGroupID = r.MeterReadingGroupID
            LEFT JOIN SCCalls lc ON lc.CallID = (SELECT MAX(c.CallID) FROM SCCalls c WHERE (@v_iIndex = 2 AND c.EquipmentID = @v_iEquipmentID)
                OR (@v_iIndex = 3 AND c.CustomerID = @v_iCustomerID))
            LEFT JOIN SCCallTypes lct ON lct.CallTypeID = lc.CallTypeID
        WHERE l.CustomerID = CASE WHEN @v_iIndex = 3 THEN @v_iCustomerID
            ELSE ISNULL((SELECT ISNULL(x.LocationID, x.CustomerID) FROM SCEquipments x WHERE x.EquipmentID = @v_iEquipmentID), @v_iLocationID) END;
        RETURN;
    END
    SELECT c.*, l.CustomerName AS LocationName, l.CustomerNumber AS LocationNumber, u.UserName, e.EquipmentContactID AS EquipContactID,
        ISNULL(e.ModelID, i.ModelID) AS ModelID
    FROM SCCalls c
        LEFT JOIN ARCustomers l ON l.CustomerID = ISNULL(c.LocationID, c.CustomerID)
        LEFT JOIN CoUsers u ON u.UserID = c.CreatorID
        LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID
        LEFT JOIN ICItems i ON i.ItemID = ISNULL(e.ItemID, c.ItemID)
    WHERE (@v_iIndex IN (0, 5) AND c.WorkOrderID = @v_iWorkOrderID)
        OR (@v_iIndex = 1 AND c.WorkOrderID = @v_iWorkOrderID AND c.Status IN ('P', 'S', 'H', 'D'))
        OR (@v_iIndex = 4 AND c.CallID IN (SELECT r.CallID FROM SCReports r WHERE r.ReportBillGroupID = @v_iBillGroupID))
    ORDER BY c.CallID;
END
GO
CREATE PROCEDURE SC_GetCallReportInfo @vi_CallID int, @vi_ReportBillGroupID int = 0
AS
BEGIN
    -- the working report of the call, or the posted one of a bill group
    IF ISNULL(@vi_ReportBillGroupID, 0) > 0
        SELECT r.* FROM SCReports r WHERE r.ReportBillGroupID = @vi_ReportBillGroupID AND (ISNULL(@vi_CallID, 0) = 0 OR r.CallID = @vi_CallID);
    ELSE
        SELECT q.* FROM SCQReports q WHERE q.CallID = @vi_CallID;
END
GO
CREATE PROCEDURE SC_GetCallReportLaborInterruptsInfo @vi_ReportLaborID int, @vi_DetailID int = NULL, @vi_ReportID int = NULL
AS
BEGIN
    SELECT i.*, c.InterruptCode, c.Description AS IntCodeDesc
    FROM SCQReportInterrupts i LEFT JOIN SCInterruptCodes c ON c.InterruptCodeID = i.InterruptCodeID
    WHERE i.ReportLaborID = @vi_ReportLaborID
    ORDER BY i.DetailID;
END
GO
CREATE PROCEDURE SC_GetDataForTextMsg @vi_CallID int
AS
BEGIN
    SELECT c.CallNumber, c.Date, c.EstStartDate, c.Description, c.Caller, c.Notes, c.PONumber, cu.CustomerName, cu.CustomerNumber,
        c.AddressStreet, c.AddressCity, c.AddressState, c.AddressZip, e.EquipmentNumber, e.SerialNumber, i.Item, i.Description AS ItemDescription,
        ct.CallType, p.Priority
    FROM SCCalls c
        LEFT JOIN ARCustomers cu ON cu.CustomerID = c.CustomerID
        LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID
        LEFT JOIN ICItems i ON i.ItemID = c.ItemID
        LEFT JOIN SCCallTypes ct ON ct.CallTypeID = c.CallTypeID
        LEFT JOIN SCPriorities p ON p.PriorityID = c.PriorityID
    WHERE c.CallID = @vi_CallID;
END
GO
CREATE PROCEDURE SC_PriorityRankSync @vi_PriorityID int = NULL
AS
BEGIN
    -- ranks are renumbered 1..n in their current order, so no two priorities share a rank
    DECLARE @ID int;
    DECLARE @Rank int;
    SET @Rank = 0;
    SET @ID = (SELECT TOP 1 PriorityID FROM SCPriorities ORDER BY Rank, PriorityID);
    WHILE @ID IS NOT NULL
    BEGIN
        SET @Rank = @Rank + 1;
        UPDATE SCPriorities SET Rank = -@Rank WHERE PriorityID = @ID;
        SET @ID = (SELECT TOP 1 PriorityID FROM SCPriorities WHERE Rank >= 0 ORDER BY Rank, PriorityID);
    END
    UPDATE SCPriorities SET Rank = -Rank WHERE Rank < 0;
END
GO
CREATE PROCEDURE SC_CallUpdateResponseTime @vi_CallID int
AS
BEGIN
    -- the time left until the call is due, in hours from now
    UPDATE SCCalls SET UntilDue = DATEDIFF(minute, GETDATE(), ReqDate) / 60.0, UntilDueLastCalcDate = GETDATE()
    WHERE CallID = @vi_CallID AND ReqDate IS NOT NULL;
END
GO
CREATE PROCEDURE SC_GetLinkedPurchaseOrders @li_CallMaterialBinID int
AS
BEGIN
    SELECT o.POID, d.DetailID, o.PONumber, ISNULL(v.VendorName, '') AS VendorName, o.Date, o.ReqDate, r.Quantity, ISNULL(d.Canceled, 0) AS Canceled,
        ISNULL(d.Received, 0) AS Received, a.PrefFullName, ISNULL(o.Locked, 0) AS Locked
    FROM POReservations r
        INNER JOIN POOrders o ON o.POID = r.POID
        INNER JOIN POOrderDetails d ON d.POID = r.POID AND d.DetailID = r.PODetailID
        LEFT JOIN APVendors v ON v.VendorID = o.VendorID
        LEFT JOIN SHAgents a ON a.AgentID = o.PurchaserID
    WHERE r.CallMaterialBinID = @li_CallMaterialBinID;
END
GO
CREATE PROCEDURE SC_GetLinkedTransferOrders @li_CallMaterialBinID int
AS
BEGIN
    SELECT t.TOID, d.DetailID, t.TONumber, ISNULL(w.Warehouse, '') AS SourceWarehouse, t.Date, t.ReqDate, r.Quantity, ISNULL(d.Canceled, 0) AS Canceled,
        ISNULL(d.Transfered, 0) AS Transfered
    FROM ICTransferOrderReservations r
        INNER JOIN ICTransferOrders t ON t.TOID = r.TOID
        INNER JOIN ICTransferOrderDetails d ON d.TOID = r.TOID AND d.DetailID = r.TODetailID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = t.SourceWarehouseID
    WHERE r.CallMaterialBinID = @li_CallMaterialBinID;
END
GO
CREATE PROCEDURE SC_QReportMaterial_RemovePOLink @vi_CallMaterialBinID int, @vs_UserID varchar(50) = NULL, @vs_Note varchar(max) = NULL,
    @vs_EmailSubject varchar(255) = NULL, @vs_EmailMessage varchar(max) = NULL
AS
BEGIN
    DELETE FROM POReservations WHERE CallMaterialBinID = @vi_CallMaterialBinID;
END
GO
CREATE PROCEDURE SC_GetEquipment @v_iEquipmentID int
AS
BEGIN
    SELECT e.EquipmentID, e.ParentID, e.EquipmentNumber, e.ItemID, e.ModelID, e.CustomerID, e.BillToID, e.BillCodeID, e.LocationID,
        e.SerialNumber, e.SerialNumberID, ISNULL(e.SerialNumberIDLocked, 0) AS SerialNumberIDLocked, e.SLACodeID, e.PriorityID,
        ISNULL(e.PriorityWeight, 0) AS PriorityWeight, ISNULL(e.TerritoryID, 0) AS TerritoryID, ISNULL(e.TechnicianID, 0) AS TechnicianID,
        e.Address, e.City, e.State, e.Zip, e.Country, e.Location, e.OfficeOpen, e.OfficeClose, e.WarrantyDate, e.EquipmentContactID,
        e.ShipToContactID, e.Contact, e.ContactPhone, e.ContactFax, e.DecisionContactID, e.DecisionMaker, e.DecisionMakerPhone,
        e.DecisionMakerFax, e.MeterContactID, e.PMDateInterval, e.PMDateDue, e.InstallDate, ISNULL(e.PMUseMeter, 0) AS PMUseMeter,
        ISNULL(e.PMUseDate, 0) AS PMUseDate, e.Remarks, e.StatusID, e.ConditionID, e.CurrentStatusHistoryID, e.MostRecentDefaultMeterReadingID,
        ISNULL(e.Active, 0) AS Active, e.AllowAutoMeterRequests, ISNULL(e.UnReviewed, 0) AS UnReviewed, e.BranchID, e.BinID, e.LeaseID,
        ISNULL(e.IsMetered, 0) AS IsMetered, ISNULL(e.RequireMeteronServiceCalls, 0) AS RequireMeteronServiceCalls,
        ISNULL(e.EinfoEnabled, 0) AS EinfoEnabled, e.UseModelCBCAParams, e.CANoCalls, e.CANoClicks, e.CANoDays, e.CBNoDays, e.CBNoClicks,
        e.NextMeterReading, e.MeterReadingCycleID, ISNULL(e.UseContractOverageCycle, 0) AS UseContractOverageCycle,
        ISNULL(e.DBFileHeaderID, 1) AS DBFileHeaderID, e.LastMeterRequest, e.OnSiteWarehouseID, e.NoteID, ISNULL(e.NoteFlag, 0) AS NoteFlag,
        e.IPAddress, e.MACAddress, e.ContractBaseDistributionCodeID,
        r.Display AS MostRecentDefaultMeterReadingDisplay, rg.ReadingDate AS MostRecentDefaultMeterReadingDate,
        mo.Model, ma.Make, i.Description AS ItemDesc, ISNULL(i.Serialized, 0) AS Serialized, i.Item, ISNULL(mo.IsHost, 0) AS ModelIsHost,
        ISNULL(mo.IsAccessory, 0) AS ModelIsAccessory, cond.ConditionName AS Condition, w.Warehouse, b.Bin
    FROM SCEquipments e
        LEFT JOIN ICItems i ON i.ItemID = e.ItemID
        LEFT JOIN ICModels mo ON mo.ModelID = ISNULL(e.ModelID, i.ModelID)
        LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
        LEFT JOIN SCEquipmentConditions cond ON cond.SCEquipmentConditionID = e.ConditionID
        LEFT JOIN MTMeterReadings r ON r.MeterReadingID = e.MostRecentDefaultMeterReadingID
        LEFT JOIN MTMeterReadingGroups rg ON rg.MeterReadingGroupID = r.MeterReadingGroupID
        LEFT JOIN ICBins b ON b.BinID = e.BinID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
    WHERE e.EquipmentID = @v_iEquipmentID;
END
GO
CREATE PROCEDURE SC_Equipments_Merge @vi_MergeID int, @vi_MergeIntoID int, @vb_VerifyMode bit, @vs_User varchar(50), @ri_Msg_Severity int OUTPUT
AS
BEGIN
    SET @ri_Msg_Severity = 0;
    IF @vi_MergeID = @vi_MergeIntoID OR NOT EXISTS (SELECT 1 FROM SCEquipments WHERE EquipmentID = @vi_MergeID)
        OR NOT EXISTS (SELECT 1 FROM SCEquipments WHERE EquipmentID = @vi_MergeIntoID)
    BEGIN
        SET @ri_Msg_Severity = 2;
        SELECT 'Both equipment records must exist and differ.' AS Message, @vi_MergeID AS EquipmentID;
        RETURN;
    END
    IF @vb_VerifyMode = 0
    BEGIN
        UPDATE SCCalls SET EquipmentID = @vi_MergeIntoID WHERE EquipmentID = @vi_MergeID;
        UPDATE SCReports SET EquipmentID = @vi_MergeIntoID WHERE EquipmentID = @vi_MergeID;
        UPDATE SCContractDetails SET EquipmentID = @vi_MergeIntoID WHERE EquipmentID = @vi_MergeID;
        UPDATE SCEquipmentHistory SET EquipmentID = @vi_MergeIntoID WHERE EquipmentID = @vi_MergeID;
        UPDATE MTMeterReadingGroups SET EquipmentID = @vi_MergeIntoID WHERE EquipmentID = @vi_MergeID;
        UPDATE MTMeters SET EquipmentID = @vi_MergeIntoID WHERE EquipmentID = @vi_MergeID
            AND MeterTypeID NOT IN (SELECT MeterTypeID FROM MTMeters WHERE EquipmentID = @vi_MergeIntoID);
        UPDATE SCEquipmentSubcomponents SET ParentEquipmentID = @vi_MergeIntoID WHERE ParentEquipmentID = @vi_MergeID;
        DELETE FROM SCEquipments WHERE EquipmentID = @vi_MergeID;
    END
    SELECT 'x' AS Message, EquipmentID FROM SCEquipments WHERE 1 = 0;
END
GO
CREATE PROCEDURE SC_ContractBaseDistCode_Merge @vi_MergeID int, @vi_MergeIntoID int, @vb_VerifyMode bit, @vs_User varchar(50), @ri_Msg_Severity int OUTPUT
AS
BEGIN
    SET @ri_Msg_Severity = 0;
    IF @vi_MergeID = @vi_MergeIntoID OR NOT EXISTS (SELECT 1 FROM SCContractBaseDistCodes WHERE BaseDistributionCodeID = @vi_MergeID)
        OR NOT EXISTS (SELECT 1 FROM SCContractBaseDistCodes WHERE BaseDistributionCodeID = @vi_MergeIntoID)
    BEGIN
        SET @ri_Msg_Severity = 2;
        SELECT 'Both distribution codes must exist and differ.' AS Message, @vi_MergeID AS BaseDistributionCodeID;
        RETURN;
    END
    IF @vb_VerifyMode = 0
    BEGIN
        UPDATE SCContracts SET BaseDistributionCodeID = @vi_MergeIntoID WHERE BaseDistributionCodeID = @vi_MergeID;
        UPDATE SCContractDetails SET BaseDistributionCodeID = @vi_MergeIntoID WHERE BaseDistributionCodeID = @vi_MergeID;
        UPDATE SCContractMeterGroups SET BaseDistributionCodeID = @vi_MergeIntoID WHERE BaseDistributionCodeID = @vi_MergeID;
        UPDATE ICItems SET BaseDistributionCodeID = @vi_MergeIntoID WHERE BaseDistributionCodeID = @vi_MergeID;
        DELETE FROM SCContractBaseDistCodeDetails WHERE BaseDistributionCodeID = @vi_MergeID;
        DELETE FROM SCContractBaseDistCodes WHERE BaseDistributionCodeID = @vi_MergeID;
    END
    SELECT 'x' AS Message, BaseDistributionCodeID FROM SCContractBaseDistCodes WHERE 1 = 0;
END
GO
CREATE PROCEDURE SC_Contract_Load @vi_ContractID int
AS
BEGIN
    -- the contract, then the sets that CoSCContract.Load reads in this order: details, meter groups, their overages, their
    -- meters, the meters available to the details, misc. charges, overage minimums, their details and their meter groups;
    -- a detail's (1-based) index is its place in ContractDetailID order, a group's in ContractMeterGroupID order
    SELECT * FROM SCContracts WHERE ContractID = @vi_ContractID;
    SELECT d.ContractDetailID, d.ContractID, d.EquipmentID, d.ItemID, ISNULL(i.Description, d.Description) AS Description, d.LocationRemarks,
        e.EquipmentNumber, i.Item, ISNULL(d.Quantity, 1) AS Quantity, ISNULL(d.UnitBaseRate, 0) AS UnitBaseRate, d.BaseRate, d.NoteID,
        d.NoteFlag, d.BillCodeID, bc.BillCode, e.SerialNumber, ei.Item AS EquipItem, e.ItemID AS EquipItemID,
        ei.Description AS EquipItemDescription, d.TaxCodeID, d.TaxExemptCodeID, ISNULL(d.Taxable, 0) AS Taxable,
        ISNULL(d.OverrideTaxable, 0) AS OverrideTaxable, ISNULL(d.BranchID, 0) AS BranchID, ISNULL(d.DivisionID, 0) AS DivisionID,
        ISNULL(d.BalanceSheetGroupID, 0) AS BalanceSheetGroupID, d.LeaseBalanceSheetGroupID, ISNULL(d.UnearnedBalance, 0) AS UnearnedBalance,
        ISNULL(d.UnearnedLeaseBalance, 0) AS UnearnedLeaseBalance, ISNULL(d.UnearnedInterestBalance, 0) AS UnearnedInterestBalance,
        ISNULL(d.UnearnedLeasePostTermBalance, 0) AS UnearnedLeasePostTermBalance, ma.Make, mo.Model,
        ISNULL(d.UseContractLease, 0) AS UseContractLease, d.StartMeterReadingGroupID, d.EndMeterReadingGroupID, d.StartDate,
        d.BillStartDate, d.StartMeterReadingDate, d.EndDate, d.BillEndDate, d.EndMeterReadingDate, ISNULL(d.ProrateStart, 0) AS ProrateStart,
        ISNULL(d.ProrateStartBillNow, 0) AS ProrateStartBillNow, ISNULL(d.ProrateStartAutoCalc, 0) AS ProrateStartAutoCalc,
        ISNULL(d.ProrateStartAmount, 0) AS ProrateStartAmount, ISNULL(d.ProrateEnd, 0) AS ProrateEnd,
        ISNULL(d.ProrateEndBillNow, 0) AS ProrateEndBillNow, ISNULL(d.ProrateEndAutoCalc, 0) AS ProrateEndAutoCalc,
        ISNULL(d.ProrateEndAmount, 0) AS ProrateEndAmount, ISNULL(d.LocationID, 0) AS LocationID, l.CustomerName, l.CustomerNumber,
        ISNULL(d.SyncLocationAddress, 0) AS SyncLocationAddress, d.Address, d.City, d.State, d.Zip, d.Country,
        (SELECT MAX(be.BaseToDate) FROM SCBillingEquipments be INNER JOIN SCBillingContracts b ON b.InvoiceID = be.InvoiceID
            AND b.ContractDetailID = be.ContractDetailID WHERE be.SCContractDetailID = d.ContractDetailID AND b.Void = 0) AS BaseBilledThruDate,
        d.BaseBilledThruDateInitial, d.BaseBillingCycledThruDate,
        (SELECT MAX(be.OverageToDate) FROM SCBillingEquipments be INNER JOIN SCBillingContracts b ON b.InvoiceID = be.InvoiceID
            AND b.ContractDetailID = be.ContractDetailID WHERE be.SCContractDetailID = d.ContractDetailID AND b.Void = 0) AS OverageBilledThruDate,
        d.OverageBilledThruDateInitial,
        (SELECT MAX(ae.BaseToDate) FROM SCAccrualEquipments ae WHERE ae.SCContractDetailID = d.ContractDetailID) AS BaseAccruedThruDate,
        d.BaseAccruedThruDateInitial, d.BaseAccrualCycledThruDate, d.BaseRateScheduleStartDate, d.BaseRateScheduleStartDateType,
        d.BaseRateScheduleIsRenewalType, d.NextBaseIncreaseDate, d.NextBaseScheduleDetailID, d.SLACodeID, sla.ServiceHourCodeID, d.TerminationCodeID,
        d.BaseDistributionCodeID, d.ContractDetailTypeID, ISNULL(d.DetailInstance, 0) AS DetailInstance,
        (SELECT COUNT(*) FROM SCContractDetails p WHERE p.ContractID = d.ContractID AND p.ContractDetailID <= d.ParentContractDetailID
            AND d.ParentContractDetailID IS NOT NULL) AS ParentIndexID,
        d.ParentContractDetailID, ISNULL(d.CombineWithParentBaseAmount, 0) AS CombineWithParentBaseAmount, d.SubLeaseMajor, d.SubLeaseMinor,
        d.LeaseTerm, d.LeasePaymentStartDate, d.LeasePaymentEndDate, d.LeaseRate, d.LeaseRateFactor, d.LeaseInterestRate, d.LeaseFinancedAmount,
        d.LeasePaymentAmount, d.LeasePrincipalBalance, d.LeaseTerminationCodeID, d.AssetNumber, d.ContractLeaseDetailID,
        bd.IsCustomDistributionCode
    FROM SCContractDetails d
        LEFT JOIN SCEquipments e ON e.EquipmentID = d.EquipmentID
        LEFT JOIN ICItems i ON i.ItemID = d.ItemID
        LEFT JOIN ICItems ei ON ei.ItemID = e.ItemID
        LEFT JOIN ICModels mo ON mo.ModelID = ISNULL(e.ModelID, ei.ModelID)
        LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
        LEFT JOIN SCBillCodes bc ON bc.BillCodeID = d.BillCodeID
        LEFT JOIN ARCustomers l ON l.CustomerID = d.LocationID
        LEFT JOIN SCContractBaseDistCodes bd ON bd.BaseDistributionCodeID = d.BaseDistributionCodeID
        LEFT JOIN SCSLACodes sla ON sla.SLACodeID = d.SLACodeID
    WHERE d.ContractID = @vi_ContractID
    ORDER BY d.ContractDetailID;
    SELECT g.*, ISNULL(g.BilledCoveredCopiesBalance, 0) AS BilledCoveredCopiesBalance,
        ISNULL(g.BilledCoveredCopiesBalanceAdjustment, 0) AS BilledCoveredCopiesBalanceAdjustment, ISNULL(g.CoveredCopiesPer, 0) AS CoveredCopiesPer,
        ISNULL(g.BillMeterGroupBaseAmount, 0) AS BillMeterGroupBaseAmount, ISNULL(g.BaseRatePerCopy, 0) AS BaseRatePerCopy,
        ISNULL(g.RoundBaseAmountDigits, 0) AS RoundBaseAmountDigits, ISNULL(g.UnearnedBalance, 0) AS UnearnedBalance,
        ISNULL(g.OverageMethodID, 0) AS OverageMethodID, ot.ContractOverageType, bd.BaseDistributionCode,
        (SELECT COUNT(*) FROM SCContractDetailMeters m WHERE m.ContractMeterGroupID = g.ContractMeterGroupID) AS MeterCount
    FROM SCContractMeterGroups g
        LEFT JOIN SCContractOverageTypes ot ON ot.ContractOverageTypeID = g.OverageTypeID
        LEFT JOIN SCContractBaseDistCodes bd ON bd.BaseDistributionCodeID = g.BaseDistributionCodeID
    WHERE g.ContractID = @vi_ContractID
    ORDER BY g.ContractMeterGroupID;
    SELECT o.ContractMeterGroupID, o.OverageDetailID, ISNULL(o.RangeEnding, 0) AS RangeEnding, ISNULL(o.Rate, 0) AS Rate,
        (SELECT COUNT(*) FROM SCContractMeterGroups g WHERE g.ContractID = @vi_ContractID AND g.ContractMeterGroupID <= o.ContractMeterGroupID)
            AS ContractMeterGroupIndex
    FROM SCContractMeterGroupOverages o INNER JOIN SCContractMeterGroups mg ON mg.ContractMeterGroupID = o.ContractMeterGroupID
    WHERE mg.ContractID = @vi_ContractID
    ORDER BY o.ContractMeterGroupID, o.OverageDetailID;
    SELECT m.ContractMeterGroupID, m.ContractDetailID, m.EquipmentID, m.MeterID, mt.MeterType, ISNULL(m.ExpectedMonthlyVolume, 0) AS ExpectedMonthlyVolume,
        ISNULL(mm.TargetMonthlyVolume, 0) AS TargetMonthlyVolume, m.ActualMonthlyVolume, m.StartCoveredCopies,
        ISNULL(m.ProrateStartAutoCalculate, 0) AS ProrateStartAutoCalculate, m.ProrateStartCoveredCopies, m.EndCoveredCopies,
        ISNULL(m.ProrateEndAutoCalculate, 0) AS ProrateEndAutoCalculate, m.ProrateEndCoveredCopies, 0 AS UnearnedBalance,
        ISNULL(m.BilledCoveredCopiesBalance, 0) AS BilledCoveredCopiesBalance,
        ISNULL(m.BilledCoveredCopiesBalanceAdjustment, 0) AS BilledCoveredCopiesBalanceAdjustment, 0 AS UnearnedCoveredCopiesBalance,
        ISNULL(m.StartCoveredCopiesHasBeenSet, 0) AS StartCoveredCopiesHasBeenSet, ISNULL(m.EndCoveredCopiesHasBeenSet, 0) AS EndCoveredCopiesHasBeenSet,
        ISNULL(mm.SequentialMeter, 0) AS SequentialMeter, m.Active,
        (SELECT COUNT(*) FROM SCContractMeterGroups g WHERE g.ContractID = @vi_ContractID AND g.ContractMeterGroupID <= m.ContractMeterGroupID)
            AS ContractMeterGroupIndex,
        (SELECT COUNT(*) FROM SCContractDetails d WHERE d.ContractID = @vi_ContractID AND d.ContractDetailID <= m.ContractDetailID) AS ContractDetailIndex
    FROM SCContractDetailMeters m
        INNER JOIN SCContractMeterGroups mg ON mg.ContractMeterGroupID = m.ContractMeterGroupID
        LEFT JOIN MTMeters mm ON mm.MeterID = m.MeterID
        LEFT JOIN MTMeterTypes mt ON mt.MeterTypeID = mm.MeterTypeID
    WHERE mg.ContractID = @vi_ContractID
    ORDER BY m.ContractMeterGroupID, m.ContractDetailID;
    SELECT d.ContractDetailID, d.EquipmentID, mm.MeterID, mt.MeterType, ISNULL(cm.ExpectedMonthlyVolume, 0) AS ExpectedMonthlyVolume,
        ISNULL(mm.TargetMonthlyVolume, 0) AS TargetMonthlyVolume, cm.ActualMonthlyVolume, ISNULL(mm.SequentialMeter, 0) AS SequentialMeter,
        ISNULL(cm.Active, mm.Active) AS Active,
        (SELECT COUNT(*) FROM SCContractDetails d2 WHERE d2.ContractID = @vi_ContractID AND d2.ContractDetailID <= d.ContractDetailID) AS ContractDetailIndex
    FROM SCContractDetails d
        INNER JOIN MTMeters mm ON mm.EquipmentID = d.EquipmentID
        LEFT JOIN MTMeterTypes mt ON mt.MeterTypeID = mm.MeterTypeID
        LEFT JOIN SCContractDetailMeters cm ON cm.ContractDetailID = d.ContractDetailID AND cm.MeterID = mm.MeterID
    WHERE d.ContractID = @vi_ContractID
    ORDER BY d.ContractDetailID, mm.MeterID;
    SELECT m.*, cc.MiscChargeCode, b.BranchName, b.BranchNumber, dv.DivisionName, dv.DivisionNumber
    FROM SCContractMiscCharges m
        LEFT JOIN SCContractMiscChargeCodes cc ON cc.MiscChargeCodeID = m.ChargeCodeID
        LEFT JOIN GLBranches b ON b.BranchID = m.BranchID
        LEFT JOIN GLDivisions dv ON dv.DivisionID = m.DivisionID
    WHERE m.ContractID = @vi_ContractID;
    SELECT * FROM SCContractOverageMinimums WHERE ContractID = @vi_ContractID;
    SELECT * FROM SCContractOverageMinimumDetails WHERE ContractID = @vi_ContractID ORDER BY DetailID;
    SELECT * FROM SCContractOverageMinimumMeterGroups WHERE ContractID = @vi_ContractID ORDER BY DetailID, MeterGroupID;
END
GO
CREATE PROCEDURE SC_GetContractsForCustomer @vd_Date datetime, @vi_EquipmentID int = NULL, @vi_ItemID int = NULL, @vi_ContractID int = NULL,
    @vi_CustomerID int = NULL
AS
BEGIN
    -- the contracts (and their lines) that cover the equipment, item, contract or customer given
    SELECT c.ContractID, c.ContractNumber, cc.ContractCode, cc.Description AS ContractCodeDesc, bc.BillCode, bc.Description AS BillCodeDesc,
        ISNULL(d.BillCodeID, c.BillCodeID) AS BillCodeID, c.StartDate AS ContractStartDate, c.ExpDate AS ContractExpDate,
        d.StartDate AS DetailStartDate, d.EndDate AS DetailEndDate, ISNULL(c.ExpCopies, 0) AS ExpCopies, 0 AS AccumCopies,
        CASE WHEN c.ExpDate > c.StartDate THEN DATEDIFF(day, c.StartDate, @vd_Date) * 100.0 / DATEDIFF(day, c.StartDate, c.ExpDate) ELSE 0 END AS PercentCompleteByDate,
        0 AS PercentCompleteByCopies, ISNULL(d.UnearnedBalance, 0) AS UnearnedBalance, c.PONumber, c.CustomerID AS ContractCustomerID,
        d.LocationID AS ContractDetailLocationID, c.BillToID AS ContractBillToID, c.BranchID AS ContractBranchID, ISNULL(c.Active, 0) AS Active,
        CASE WHEN ISNULL(c.Active, 0) = 1 AND c.StartDate <= @vd_Date AND (c.ExpDate IS NULL OR c.ExpDate >= @vd_Date)
            AND (d.ContractDetailID IS NULL OR d.EndDate IS NULL OR d.EndDate >= @vd_Date) THEN 1 ELSE 0 END AS CurrentAndActive,
        CASE WHEN c.ExpDate < @vd_Date THEN 1 ELSE 0 END AS Expired,
        e.CustomerID AS EquipCustomerID, e.CustomerID AS EquipParentCustomerID, e.LocationID AS EquipLocationID, e.BillToID AS EquipBillToID,
        ISNULL(c.BSABillForServices, 0) AS BSABillForServices, ISNULL(c.BSALaborDiscount, 0) AS BSALaborDiscount,
        ISNULL(c.BSAMaterialsDiscount, 0) AS BSAMaterialsDiscount, c.ServiceHourCodeID AS DetailServiceHourCodeID,
        c.ServiceHourCodeID AS ContractServiceHourCodeID, d.ContractDetailID,
        CASE WHEN e.CustomerID IS NULL OR e.CustomerID = c.CustomerID THEN 1 ELSE 0 END AS ContractEquipCustomerMatch, c.ContractStatusID,
        '' AS ContractStatus, 0 AS TimeBlockBased
    FROM SCContracts c
        LEFT JOIN SCContractDetails d ON d.ContractID = c.ContractID
            AND ((ISNULL(@vi_EquipmentID, 0) > 0 AND d.EquipmentID = @vi_EquipmentID) OR (ISNULL(@vi_ItemID, 0) > 0 AND d.ItemID = @vi_ItemID))
        LEFT JOIN SCEquipments e ON e.EquipmentID = d.EquipmentID
        LEFT JOIN SCContractCodes cc ON cc.ContractCodeID = c.ContractCodeID
        LEFT JOIN SCBillCodes bc ON bc.BillCodeID = ISNULL(d.BillCodeID, c.BillCodeID)
    WHERE (ISNULL(@vi_ContractID, 0) <= 0 OR c.ContractID = @vi_ContractID)
        AND (ISNULL(@vi_CustomerID, 0) <= 0 OR c.CustomerID = @vi_CustomerID)
        AND ((ISNULL(@vi_EquipmentID, 0) <= 0 AND ISNULL(@vi_ItemID, 0) <= 0) OR d.ContractDetailID IS NOT NULL)
        AND c.StartDate <= @vd_Date
    ORDER BY c.ContractNumber;
END
GO
CREATE PROCEDURE SC_GetContractsForEquipment @vd_Date datetime, @vi_EquipmentID int = 0, @vs_EquipmentWhere varchar(1000) = '', @vi_ContractID int = NULL,
    @vs_ContractWhere varchar(1000) = ''
AS
BEGIN
    -- copies used on the contract's equipment since the contract started, up to the date
    SELECT ISNULL(SUM(r.Actual - ISNULL(s.Actual, 0)), 0) AS AccumCopies, MAX(g.ReadingDate) AS MaxExpCopyReadingDate
    FROM SCContractDetails d
        INNER JOIN SCContracts c ON c.ContractID = d.ContractID
        INNER JOIN MTMeters m ON m.EquipmentID = d.EquipmentID
        INNER JOIN MTMeterReadings r ON r.MeterReadingID = (SELECT TOP 1 r2.MeterReadingID FROM MTMeterReadings r2
                INNER JOIN MTMeterReadingGroups g2 ON g2.MeterReadingGroupID = r2.MeterReadingGroupID
            WHERE r2.MeterID = m.MeterID AND r2.IsValid = 1 AND g2.ReadingDate <= @vd_Date ORDER BY g2.ReadingDate DESC, r2.MeterReadingID DESC)
        INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
        LEFT JOIN MTMeterReadings s ON s.MeterReadingID = (SELECT TOP 1 r3.MeterReadingID FROM MTMeterReadings r3
                INNER JOIN MTMeterReadingGroups g3 ON g3.MeterReadingGroupID = r3.MeterReadingGroupID
            WHERE r3.MeterID = m.MeterID AND r3.IsValid = 1 AND g3.ReadingDate <= c.StartDate ORDER BY g3.ReadingDate DESC, r3.MeterReadingID DESC)
    WHERE (ISNULL(@vi_ContractID, 0) <= 0 OR d.ContractID = @vi_ContractID)
        AND (ISNULL(@vi_EquipmentID, 0) <= 0 OR d.EquipmentID = @vi_EquipmentID)
        AND ISNULL(m.IsDefault, 0) = 1;
END
GO
CREATE PROCEDURE SC_ContractResetUnEarnedBalance @vi_ContractID int
AS
BEGIN
    UPDATE SCContractDetails SET UnearnedBalance = 0 WHERE ContractID = @vi_ContractID;
    UPDATE SCContractMeterGroups SET UnearnedBalance = 0 WHERE ContractID = @vi_ContractID;
END
GO
CREATE PROCEDURE SC_Contract_GetCurrentItemRate_Base @vi_ItemID int, @vi_BillingCycleID int = NULL, @vi_BaseRatePeriod int = NULL,
    @vi_BaseRatePeriodType int = NULL, @vi_BillCodeID int = NULL, @vi_ServiceHourCodeID int = NULL, @rm_NextRate money OUTPUT,
    @ri_ItemContractRateID int OUTPUT, @rb_RateFound bit OUTPUT
AS
BEGIN
    -- the most specific contract rate of the item: matching bill code, cycle and service hours count for more
    SET @rb_RateFound = 0;
    SET @rm_NextRate = 0;
    SET @ri_ItemContractRateID = NULL;
    SELECT TOP 1 @ri_ItemContractRateID = ItemContractRateID, @rm_NextRate = Rate
    FROM ICItemContractRates
    WHERE ItemID = @vi_ItemID AND (BillCodeID IS NULL OR BillCodeID = @vi_BillCodeID) AND (BillingCycleID IS NULL OR BillingCycleID = @vi_BillingCycleID)
        AND (ServiceHourCodeID IS NULL OR ServiceHourCodeID = @vi_ServiceHourCodeID)
    ORDER BY CASE WHEN BillCodeID IS NULL THEN 0 ELSE 4 END + CASE WHEN BillingCycleID IS NULL THEN 0 ELSE 2 END
        + CASE WHEN ServiceHourCodeID IS NULL THEN 0 ELSE 1 END DESC;
    IF @ri_ItemContractRateID IS NOT NULL SET @rb_RateFound = 1;
END
GO
CREATE PROCEDURE SC_Contract_GetCurrentItemRate @vi_ItemID int, @vi_BillCodeID int = NULL, @vi_BillingCycleID int = NULL, @vi_BaseRatePeriod int = NULL,
    @vi_BaseRatePeriodType int = NULL, @vi_ServiceHourCodeID int = NULL, @vm_CurrentBaseRate money = 0, @vi_ContractDetailID int = NULL,
    @rm_NextRate money OUTPUT, @ri_ItemContractRateID int OUTPUT, @rb_RateFound bit OUTPUT
AS
BEGIN
    EXEC SC_Contract_GetCurrentItemRate_Base @vi_ItemID = @vi_ItemID, @vi_BillingCycleID = @vi_BillingCycleID, @vi_BaseRatePeriod = @vi_BaseRatePeriod,
        @vi_BaseRatePeriodType = @vi_BaseRatePeriodType, @vi_BillCodeID = @vi_BillCodeID, @vi_ServiceHourCodeID = @vi_ServiceHourCodeID,
        @rm_NextRate = @rm_NextRate OUTPUT, @ri_ItemContractRateID = @ri_ItemContractRateID OUTPUT, @rb_RateFound = @rb_RateFound OUTPUT;
    IF @rb_RateFound = 0 SET @rm_NextRate = @vm_CurrentBaseRate;
END
GO
CREATE PROCEDURE SC_CheckUsageLimitOnItem @vi_EquipmentID int = NULL, @vi_ContractID int = NULL, @vi_ItemID int, @vd_EquipQuantity float = 0,
    @vd_TransQuantity float = 0, @rb_IsOverLimit bit OUTPUT, @ri_ContractItemLimitID int OUTPUT, @ri_ContractItemLimitLevel int OUTPUT,
    @rd_MaxAllowed float OUTPUT
AS
BEGIN
    DECLARE @Limit float;
    DECLARE @Used float;
    SET @rb_IsOverLimit = 0;
    SET @ri_ContractItemLimitID = NULL;
    SET @ri_ContractItemLimitLevel = 0;
    SET @rd_MaxAllowed = 0;
    -- a limit on the contract line of the equipment comes before a limit on the whole contract
    SELECT TOP 1 @ri_ContractItemLimitID = l.ContractItemLimitID, @Limit = l.QuantityLimit, @Used = ISNULL(l.QuantityUsed, 0) + ISNULL(l.QuantityAllocated, 0),
        @ri_ContractItemLimitLevel = CASE WHEN l.ContractDetailID IS NULL THEN 1 ELSE 2 END
    FROM SCContractItemLimits l LEFT JOIN SCContractDetails d ON d.ContractDetailID = l.ContractDetailID
    WHERE l.ContractID = @vi_ContractID AND l.RelatedItemID = @vi_ItemID AND (l.ContractDetailID IS NULL OR d.EquipmentID = @vi_EquipmentID)
    ORDER BY CASE WHEN l.ContractDetailID IS NULL THEN 1 ELSE 0 END;
    IF @ri_ContractItemLimitID IS NOT NULL AND @Limit IS NOT NULL
    BEGIN
        SET @rd_MaxAllowed = @Limit - @Used;
        IF @vd_TransQuantity > @rd_MaxAllowed SET @rb_IsOverLimit = 1;
    END
END
GO
CREATE PROCEDURE SC_ContractBSAGetPendingAmounts @vi_ContractID int, @vm_Amount money OUTPUT
AS
BEGIN
    -- service not yet billed on a bill-for-services contract
    SET @vm_Amount = ISNULL((SELECT SUM(ISNULL(LaborAmount, 0) + ISNULL(MaterialAmount, 0) + ISNULL(TravelAmount, 0) + ISNULL(MiscAmount, 0))
        FROM SCQReports WHERE ContractID = @vi_ContractID AND ISNULL(BSABillForServices, 0) = 1), 0);
END
GO
CREATE PROCEDURE SC_BuyoutLease @vi_LinkID int
AS
BEGIN
    -- the remaining lease payments are settled by the buyout
    UPDATE SCLeaseAmortizations SET Locked = 1 WHERE LinkID = @vi_LinkID AND InvoiceID IS NULL AND ReceiptID IS NULL;
    UPDATE SCContractLeases SET Active = 0, TerminationDate = GETDATE() WHERE ContractLeaseID = @vi_LinkID;
END
GO
CREATE PROCEDURE SC_PostLease @vi_LeaseID int, @vs_ExistingEquipmentIDs varchar(8000) = '', @vb_Update bit = 0
AS
BEGIN
    DECLARE @Term int;
    DECLARE @Start datetime;
    DECLARE @Payment money;
    DECLARE @n int;
    -- the contract lines of the lease's equipment use the lease
    UPDATE SCContractDetails SET UseContractLease = 1
    WHERE EquipmentID IN (SELECT EquipmentID FROM SCContractLeaseDetails WHERE ContractLeaseID = @vi_LeaseID);
    -- a new lease gets its payment schedule
    IF NOT EXISTS (SELECT 1 FROM SCLeaseAmortizations WHERE LinkID = @vi_LeaseID)
    BEGIN
        SELECT @Term = ISNULL(Term, 0), @Start = StartDate, @Payment = ISNULL(PaymentAmount, 0) FROM SCContractLeases WHERE ContractLeaseID = @vi_LeaseID;
        SET @n = 0;
        WHILE @n < @Term
        BEGIN
            INSERT INTO SCLeaseAmortizations (LinkID, ContractLeaseID, ExpectedDate, Locked) VALUES (@vi_LeaseID, @vi_LeaseID, DATEADD(month, @n, @Start), 0);
            SET @n = @n + 1;
        END
    END
END
GO
CREATE PROCEDURE SC_BillingContractAccumulatedCopies @vd_Date datetime, @vi_ContractID int, @rm_AccumulatedCopies float OUTPUT
AS
BEGIN
    DECLARE @Copies float;
    SET @Copies = 0;
    SELECT @Copies = ISNULL(SUM(ISNULL(BilledCoveredCopiesBalance, 0)), 0) FROM SCContractDetailMeters WHERE ContractID = @vi_ContractID;
    SET @rm_AccumulatedCopies = ISNULL(@Copies, 0)
        + ISNULL((SELECT SUM(ISNULL(m.EndMeterActual, 0) - ISNULL(m.BeginMeterActual, 0)) FROM SCBillingMeters m
            INNER JOIN SCBillingContracts bc ON bc.BillingContractID = m.BillingContractID
            WHERE bc.ContractID = @vi_ContractID AND m.EndMeterReadingDate <= @vd_Date), 0);
END
GO
CREATE PROCEDURE SC_Accruals_GetEstimatedAccumulatedCopiesAndBilledAmount @vi_ContractID int, @vd_TargetDate datetime
AS
BEGIN
    DECLARE @Start datetime;
    SELECT @Start = ISNULL(BaseBillingStartDate, StartDate) FROM SCContracts WHERE ContractID = @vi_ContractID;
    SELECT 0 AS EstCopies,
        ISNULL((SELECT SUM(bc.BaseAmount) FROM SCBillingContracts bc WHERE bc.ContractID = @vi_ContractID AND bc.BaseToDate <= @vd_TargetDate), 0) AS BilledAmount,
        DATEDIFF(month, @Start, @vd_TargetDate) AS BilledMonths, DATEDIFF(day, @Start, @vd_TargetDate) AS BilledDays, 0 AS UseAccrueToDays,
        0 AS UseBilledDays, DATEDIFF(month, @Start, @vd_TargetDate) AS AccrueToMonths, DATEDIFF(day, @Start, @vd_TargetDate) AS AccrueToDays;
END
GO
CREATE PROCEDURE SC_ContractInvoicePreviewCleanup @LeaseID int = NULL
AS
BEGIN
    -- invoice previews are queued in the date range mode (2); they go when the preview is done
    DELETE FROM SCQBillingContracts WHERE BillingID IN (SELECT BillingID FROM SCQBillings WHERE BillingQueueModeID = 2);
    DELETE FROM SCQBillingEquipments WHERE BillingID IN (SELECT BillingID FROM SCQBillings WHERE BillingQueueModeID = 2);
    DELETE FROM SCQBillingMeterGroups WHERE BillingID IN (SELECT BillingID FROM SCQBillings WHERE BillingQueueModeID = 2);
    DELETE FROM SCQBillingMeters WHERE BillingID IN (SELECT BillingID FROM SCQBillings WHERE BillingQueueModeID = 2);
    DELETE FROM SCQBillings WHERE BillingQueueModeID = 2;
END
GO
CREATE PROCEDURE SC_ContractInvoicePreviewBillingDateGet @vi_ContractID int
AS
BEGIN
    SELECT CASE WHEN BaseNextBillingDate IS NULL OR (OverageNextBillingDate IS NOT NULL AND OverageNextBillingDate < BaseNextBillingDate)
        THEN OverageNextBillingDate ELSE BaseNextBillingDate END AS BillingDate
    FROM SCContracts WHERE ContractID = @vi_ContractID;
END
GO
CREATE PROCEDURE SC_ContractInvoicePreviewBillingGetInitialGroup @vi_ContractID int, @vd_BillingCutoffDate datetime
AS
BEGIN
    -- contracts billed together with this one: same bill-to and billing group
    SELECT c.ContractID FROM SCContracts c INNER JOIN SCContracts me ON me.ContractID = @vi_ContractID
    WHERE c.ContractID = @vi_ContractID
        OR (c.BillToID = me.BillToID AND c.BillGroupID = me.BillGroupID AND me.BillGroupID IS NOT NULL AND ISNULL(c.Active, 0) = 1
            AND (c.BaseNextBillingDate <= @vd_BillingCutoffDate OR c.OverageNextBillingDate <= @vd_BillingCutoffDate))
    ORDER BY c.ContractID;
END
GO
CREATE PROCEDURE SC_BillingChangeQueueStatus @vs_QueueSource varchar(1), @vs_FromStatus varchar(1), @vs_ToStatus varchar(1), @vs_Where varchar(4000) = ''
AS
BEGIN
    DECLARE @sql varchar(max);
    -- the queued contract lines of the chosen billings move from one state to another
    SET @sql = 'UPDATE SCQBillingContracts SET Status = ''' + REPLACE(@vs_ToStatus, '''', '''''') + ''' WHERE ISNULL(Status, '''') = '''
        + REPLACE(ISNULL(@vs_FromStatus, ''), '''', '''''') + '''';
    IF LEN(ISNULL(@vs_Where, '')) > 0
        SET @sql = @sql + ' AND BillingID IN (SELECT q.BillingID FROM SCQBillings q INNER JOIN SCQBillingContracts qc ON qc.BillingID = q.BillingID '
            + CASE WHEN LTRIM(@vs_Where) LIKE 'WHERE%' THEN @vs_Where ELSE 'WHERE ' + @vs_Where END + ')';
    EXEC (@sql);
END
GO
CREATE PROCEDURE SC_BillingRefreshMeterReadings @vs_BillingIDs varchar(4000) = '', @vs_UserID varchar(50) = NULL, @vi_BillingMeterID int = NULL
AS
BEGIN
    -- queued meters and their base cycles are written under their meter group; they take its billing and contract line here
    UPDATE SCQBillingMeters SET BillingID = (SELECT g.BillingID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeters.BillingMeterGroupID),
        ContractDetailID = (SELECT g.ContractDetailID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeters.BillingMeterGroupID)
    WHERE BillingID IS NULL;
    UPDATE SCQBillingMeterBaseCycleCharges SET
        BillingID = (SELECT g.BillingID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeterBaseCycleCharges.BillingMeterGroupID),
        ContractDetailID = (SELECT g.ContractDetailID FROM SCQBillingMeterGroups g
            WHERE g.BillingMeterGroupID = SCQBillingMeterBaseCycleCharges.BillingMeterGroupID)
    WHERE BillingID IS NULL;
    -- each queued meter takes the latest valid readings on or before the start and up to the end of its overage period
    UPDATE SCQBillingMeters SET BeginMeterReadingID = (SELECT TOP 1 r.MeterReadingID FROM MTMeterReadings r
            INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
        WHERE r.MeterID = SCQBillingMeters.MeterID AND r.IsValid = 1 AND r.OverriddenByID IS NULL AND g.ReadingDate <= SCQBillingMeters.OverageFromDate
        ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC),
        EndMeterReadingID = (SELECT TOP 1 r.MeterReadingID FROM MTMeterReadings r
            INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
        WHERE r.MeterID = SCQBillingMeters.MeterID AND r.IsValid = 1 AND r.OverriddenByID IS NULL
            AND g.ReadingDate > SCQBillingMeters.OverageFromDate
            AND (SCQBillingMeters.OverageToDate IS NULL OR g.ReadingDate <= DATEADD(day, 1, SCQBillingMeters.OverageToDate))
        ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC), UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE (ISNULL(@vi_BillingMeterID, 0) > 0 AND BillingMeterID = @vi_BillingMeterID)
        OR (ISNULL(@vi_BillingMeterID, 0) <= 0 AND ',' + REPLACE(@vs_BillingIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingID) + ',%');
END
GO
CREATE PROCEDURE SC_BillingValidate @vs_BillingIDs varchar(4000) = '', @vs_BillingContractIDs varchar(4000) = '', @vi_BillingMeterID int = NULL
AS
BEGIN
    -- queued meters and their base cycles are written under their meter group; they take its billing and contract line here
    UPDATE SCQBillingMeters SET BillingID = (SELECT g.BillingID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeters.BillingMeterGroupID),
        ContractDetailID = (SELECT g.ContractDetailID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeters.BillingMeterGroupID)
    WHERE BillingID IS NULL;
    UPDATE SCQBillingMeterBaseCycleCharges SET
        BillingID = (SELECT g.BillingID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeterBaseCycleCharges.BillingMeterGroupID),
        ContractDetailID = (SELECT g.ContractDetailID FROM SCQBillingMeterGroups g
            WHERE g.BillingMeterGroupID = SCQBillingMeterBaseCycleCharges.BillingMeterGroupID)
    WHERE BillingID IS NULL;
    -- a queued contract line is valid when every meter it bills has a reading; otherwise it waits with a warning
    UPDATE SCQBillingContracts SET
        Status = CASE WHEN EXISTS (SELECT 1 FROM SCQBillingMeters m WHERE m.BillingID = SCQBillingContracts.BillingID AND m.EndMeterReadingID IS NULL)
            THEN 'W' ELSE 'V' END,
        Message = CASE WHEN EXISTS (SELECT 1 FROM SCQBillingMeters m WHERE m.BillingID = SCQBillingContracts.BillingID AND m.EndMeterReadingID IS NULL)
            THEN 'Meter readings are missing.' ELSE NULL END
    WHERE ISNULL(Status, '') <> 'R'
        AND ((LEN(ISNULL(@vs_BillingIDs, '')) > 0 AND ',' + REPLACE(@vs_BillingIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingID) + ',%')
            OR (LEN(ISNULL(@vs_BillingContractIDs, '')) > 0
                AND ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%')
            OR (ISNULL(@vi_BillingMeterID, 0) > 0 AND BillingID IN (SELECT BillingID FROM SCQBillingMeters WHERE BillingMeterID = @vi_BillingMeterID)));
END
GO
CREATE PROCEDURE SC_BillingAcknowledgeMessageInQueue @vs_BillingContractIDs varchar(4000)
AS
BEGIN
    UPDATE SCQBillingContracts SET MessageAcknowledgeFlag = 1
    WHERE MessageAcknowledgeFlag = 2 AND ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%';
END
GO
CREATE PROCEDURE SC_BillingOverrideWarningsInQueue @vs_BillingContractIDs varchar(4000)
AS
BEGIN
    UPDATE SCQBillingContracts SET Status = 'V'
    WHERE Status = 'W' AND ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%';
END
GO
CREATE PROCEDURE SC_BillingRemoveOveragesInQueue @vs_BillingContractIDs varchar(4000)
AS
BEGIN
    -- the overage part of the chosen queued contract lines is dropped; the base part stays
    UPDATE SCQBillingContracts SET Amount = ISNULL(Amount, 0) - ISNULL(OverageAmount, 0), OverageAmount = 0, Status = NULL
    WHERE ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%';
    UPDATE SCQBillingMeters SET DistOverageAmount = 0, DistContractAdjOverageAmount = 0
    WHERE BillingID IN (SELECT BillingID FROM SCQBillingContracts
        WHERE ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%');
    UPDATE SCQBillings SET Total = ISNULL((SELECT SUM(c.Amount) FROM SCQBillingContracts c WHERE c.BillingID = SCQBillings.BillingID), 0) + ISNULL(Tax, 0)
    WHERE BillingID IN (SELECT BillingID FROM SCQBillingContracts
        WHERE ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%');
    SELECT q.TaxCodeID, q.CustomerID, q.BillToID FROM SCQBillings q
    WHERE q.BillingID IN (SELECT BillingID FROM SCQBillingContracts
        WHERE ',' + REPLACE(@vs_BillingContractIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), BillingContractID) + ',%');
END
GO
CREATE PROCEDURE SC_BillingCalcFinalAfterTaxCalculations_Batch @vi_BillingID int, @vs_UserID varchar(50) = NULL, @vd_TransDate datetime = NULL
AS
BEGIN
    -- the billing total is its lines plus the tax worked out for it
    UPDATE SCQBillings SET Tax = ISNULL((SELECT SUM(t.Amount) FROM SCQBillingTaxDetails t WHERE t.BillingID = SCQBillings.BillingID), ISNULL(Tax, 0)),
        UpdatorID = ISNULL(@vs_UserID, UpdatorID), LastUpdate = GETDATE()
    WHERE BillingID = @vi_BillingID;
    UPDATE SCQBillings SET Total = ISNULL((SELECT SUM(c.Amount) FROM SCQBillingContracts c WHERE c.BillingID = SCQBillings.BillingID), 0) + ISNULL(Tax, 0)
    WHERE BillingID = @vi_BillingID;
END
GO
CREATE PROCEDURE SC_PostBillingVoid @vi_InvoiceID int, @vi_VoidID int = NULL, @vs_UserID varchar(50) = NULL, @vb_Reset bit = 0
AS
BEGIN
    -- The credit memo @vi_InvoiceID voids the billing of invoice @vi_VoidID: both are left out of what counts as billed (the
    -- contracts' dates were put back by the caller when asked to reset), the memo's reversed charges become its lines, the
    -- unearned balances give back what was billed, and the memo posts.
    DECLARE @Lines int;
    UPDATE SCBillingContracts SET Void = 1 WHERE InvoiceID IN (@vi_InvoiceID, @vi_VoidID);
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCBillingBases h2 WHERE h2.InvoiceID = h.InvoiceID AND (h2.ContractDetailID < h.ContractDetailID OR (h2.ContractDetailID = h.ContractDetailID AND h2.DetailID <= h.DetailID))), 'Base charge', h.GLID, h.DeptID, h.BranchID, h.DivisionID, h.BalanceSheetGroupID, h.Amount, h.TaxFlagID, h.TaxFlag, h.TaxCodeID, h.Taxable, h.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCBillingBases h2 WHERE h2.InvoiceID = h.InvoiceID AND (h2.ContractDetailID < h.ContractDetailID OR (h2.ContractDetailID = h.ContractDetailID AND h2.DetailID <= h.DetailID))), @vs_UserID, @vs_UserID
    FROM SCBillingBases h WHERE h.InvoiceID = @vi_InvoiceID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCBillingBases h2 WHERE h2.InvoiceID = h.InvoiceID AND (h2.ContractDetailID < h.ContractDetailID OR (h2.ContractDetailID = h.ContractDetailID AND h2.DetailID <= h.DetailID)) AND ISNULL(h2.DiscAmount, 0) <> 0 AND h2.DiscGLID IS NOT NULL), 'Base discount', h.DiscGLID, NULL, h.BranchID, h.DivisionID, h.BalanceSheetGroupID, -h.DiscAmount, h.TaxFlagID, h.TaxFlag, h.TaxCodeID, h.Taxable, h.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCBillingBases h2 WHERE h2.InvoiceID = h.InvoiceID AND (h2.ContractDetailID < h.ContractDetailID OR (h2.ContractDetailID = h.ContractDetailID AND h2.DetailID <= h.DetailID)) AND ISNULL(h2.DiscAmount, 0) <> 0 AND h2.DiscGLID IS NOT NULL), @vs_UserID, @vs_UserID
    FROM SCBillingBases h WHERE h.InvoiceID = @vi_InvoiceID AND ISNULL(h.DiscAmount, 0) <> 0 AND h.DiscGLID IS NOT NULL;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCBillingLeases h2 WHERE h2.InvoiceID = h.InvoiceID AND (h2.ContractDetailID < h.ContractDetailID OR (h2.ContractDetailID = h.ContractDetailID AND h2.DetailID <= h.DetailID))), 'Lease charge', h.GLID, h.DeptID, h.BranchID, h.DivisionID, h.BalanceSheetGroupID, h.Amount, h.TaxFlagID, h.TaxFlag, h.TaxCodeID, h.Taxable, h.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCBillingLeases h2 WHERE h2.InvoiceID = h.InvoiceID AND (h2.ContractDetailID < h.ContractDetailID OR (h2.ContractDetailID = h.ContractDetailID AND h2.DetailID <= h.DetailID))), @vs_UserID, @vs_UserID
    FROM SCBillingLeases h WHERE h.InvoiceID = @vi_InvoiceID;
    SET @Lines = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID), 0);
    INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID, TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, LineNumber, CreatorID, UpdatorID)
    SELECT @vi_InvoiceID, @Lines + (SELECT COUNT(*) FROM SCBillingContractMiscCharges h2 WHERE h2.InvoiceID = h.InvoiceID AND h2.BillingContractMiscChargeID <= h.BillingContractMiscChargeID), h.Description, h.GLID, h.DeptID, h.BranchID, h.DivisionID, h.BalanceSheetGroupID, h.Amount, h.TaxFlagID, h.TaxFlag, h.TaxCodeID, h.Taxable, h.TaxExemptCodeID, @Lines + (SELECT COUNT(*) FROM SCBillingContractMiscCharges h2 WHERE h2.InvoiceID = h.InvoiceID AND h2.BillingContractMiscChargeID <= h.BillingContractMiscChargeID), @vs_UserID, @vs_UserID
    FROM SCBillingContractMiscCharges h WHERE h.InvoiceID = @vi_InvoiceID;
    UPDATE SCContracts SET UnearnedBalance = ISNULL(UnearnedBalance, 0) + ISNULL((SELECT SUM(ISNULL(b.BaseAmount, 0) + ISNULL(b.DiscAmount, 0))
            FROM SCBillingContracts b WHERE b.InvoiceID = @vi_InvoiceID AND b.ContractID = SCContracts.ContractID AND b.Accrual = 1
            AND ISNULL(b.SumIndividualBaseRates, 0) = 0), 0)
    WHERE ContractID IN (SELECT ContractID FROM SCBillingContracts WHERE InvoiceID = @vi_InvoiceID AND Accrual = 1);
    EXEC AR_PostInvoice @vi_InvoiceID = @vi_InvoiceID;
END
GO
CREATE PROCEDURE SC_PostQBillingToProposal @vs_UserID varchar(50), @vi_BillingID int, @vs_ProposalNumber varchar(15), @vs_Type varchar(2) = 'P',
    @vf_TermDiscountRate float = 0, @vd_TermDiscountDate datetime = NULL, @vd_Date datetime = NULL, @vd_DueDate datetime = NULL,
    @vs_Batch varchar(15) = NULL, @vb_FirstTime bit = 0, @ri_ProposalID int OUTPUT
AS
BEGIN
    -- the queued billing becomes a proposal that waits for acceptance
    SET @ri_ProposalID = ISNULL((SELECT MAX(ProposalID) FROM SCProposals), 0) + 1;
    INSERT INTO SCProposals (ProposalID, ProposalNumber, BillingID, Description, ReportDefinitionGroupID, Void)
    SELECT @ri_ProposalID, @vs_ProposalNumber, @vi_BillingID, Description, ReportDefinitionGroupID, 0 FROM SCQBillings WHERE BillingID = @vi_BillingID;
    INSERT INTO SCProposalContracts (ProposalID, ContractID, Void)
    SELECT DISTINCT @ri_ProposalID, ContractID, 0 FROM SCQBillingContracts WHERE BillingID = @vi_BillingID;
    UPDATE SCQBillings SET ProposalID = @ri_ProposalID WHERE BillingID = @vi_BillingID;
END
GO
CREATE PROCEDURE SC_Billing_LoadForPhase2 @vi_BillingID int
AS
BEGIN
    -- queued meters and their base cycles are written under their meter group; they take its billing and contract line here
    UPDATE SCQBillingMeters SET BillingID = (SELECT g.BillingID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeters.BillingMeterGroupID),
        ContractDetailID = (SELECT g.ContractDetailID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeters.BillingMeterGroupID)
    WHERE BillingID IS NULL;
    UPDATE SCQBillingMeterBaseCycleCharges SET
        BillingID = (SELECT g.BillingID FROM SCQBillingMeterGroups g WHERE g.BillingMeterGroupID = SCQBillingMeterBaseCycleCharges.BillingMeterGroupID),
        ContractDetailID = (SELECT g.ContractDetailID FROM SCQBillingMeterGroups g
            WHERE g.BillingMeterGroupID = SCQBillingMeterBaseCycleCharges.BillingMeterGroupID)
    WHERE BillingID IS NULL;
    -- the queued billing with all its charges, one result set a level, each ordered by its contract line
    SELECT * FROM SCQBillings WHERE BillingID = @vi_BillingID;
    -- the queued contracts with their contract's dates, cycle lengths and adjustment fees; an overage billed to the separate
    -- overage bill-to is queued on its own billing, so a queued contract is never the base half of such a pair
    SELECT qc.BillingContractID, qc.BillingID, qc.ContractDetailID, qc.ContractID, qc.ExtendedTypeID, qc.PONumber,
        ISNULL(qc.SumIndividualBaseRates, 0) AS SumIndividualBaseRates, ISNULL(qc.BaseAmount, 0) AS BaseAmount, qc.MGBaseAmount,
        ISNULL(qc.DiscAmount, 0) AS DiscAmount, qc.BaseDistCodeID, ISNULL(qc.BaseBillingTypeID, 0) AS BaseBillingTypeID, qc.BranchID, qc.DivisionID,
        ISNULL(qc.BalanceSheetGroupID, 0) AS BalanceSheetGroupID, qc.LeaseDivisionID, qc.LeaseBalanceSheetGroupID, qc.Message,
        qc.MessageAcknowledgeFlag, ISNULL(qc.BaseCyclesBilled, 0) AS BaseCyclesBilled, qc.BaseFromDate, qc.BaseToDate, qc.CurNonAdjustedBaseAmount,
        qc.BaseRatePeriod, qc.BaseRatePeriodType, qc.NonAdjustedBaseLastBillingDate, qc.NonAdjustedBaseNextBillingDate,
        qc.NonAdjustedBaseBillingStartDate, qc.NextBaseAmount, qc.NextBaseMethod, qc.NextBaseRateIncreaseValue, qc.NextBaseRoundNoDigits,
        qc.NextBaseIncreaseDate, qc.NextBaseScheduleDetailID, qc.NextMGBaseAmount, qc.NextMGBaseMethod, qc.NextMGBaseRateIncreaseValue,
        qc.NextMGBaseRoundNoDigits, qc.NextMGBaseIncreaseDate, qc.NextMGBaseScheduleDetailID,
        ISNULL(qc.OverageCyclesBilled, 0) AS OverageCyclesBilled, qc.OverageFromDate, qc.OverageToDate, qc.NonAdjustedOverageLastBillingDate,
        qc.NonAdjustedOverageNextBillingDate, qc.NonAdjustedOverageBillingStartDate, qc.NextOvgMethod, qc.NextOvgRateIncreaseValue,
        qc.NextOvgRoundNoDigits, qc.NextOvgIncreaseDate, qc.NextOvgScheduleDetailID, qc.Copies, ISNULL(qc.ExpCopies, 0) AS ExpCopies,
        ISNULL(qc.BillForServices, 0) AS BillForServices, ISNULL(qc.BaseEarnedAmount, 0) AS BaseEarnedAmount,
        ISNULL(qc.DiscountEarnedAmount, 0) AS DiscountEarnedAmount, qc.MinimumBalance, ISNULL(qc.MinimumBilling, 0) AS MinimumBilling,
        qc.UnearnedBalance, ISNULL(qc.MiscChargeAmount, 0) AS MiscChargeAmount, qc.MiscChargeTaxFlagID, qc.MiscChargeTaxFlag,
        qc.MiscChargeDescription, qc.MiscChargeDescriptionBaseOnly, qc.MiscChargeGLID, qc.MiscChargeDeptID, qc.MiscContinuous,
        qc.MiscChargeBillCycleFlag, qc.ContractAdjCodeID, ISNULL(qc.ContractAdjBaseTaxFlagID, 0) AS ContractAdjBaseTaxFlagID,
        ISNULL(qc.ContractAdjBaseTaxFlag, 0) AS ContractAdjBaseTaxFlag, ISNULL(qc.ContractAdjOverageTaxFlagID, 0) AS ContractAdjOverageTaxFlagID,
        ISNULL(qc.ContractAdjOverageTaxFlag, 0) AS ContractAdjOverageTaxFlag, qc.ContractAdjBaseGLID, qc.ContractAdjBaseDeptID,
        qc.ContractAdjOverageGLID, qc.ContractAdjOverageDeptID, qc.ContractAdjDescription, qc.LeaseAmount, qc.LeaseTaxFlagID, qc.LeaseTaxFlag,
        qc.LeaseGLID, qc.LeaseDeptID, ISNULL(qc.LeaseSumIndividualAmounts, 0) AS LeaseSumIndividualAmounts,
        ISNULL(qc.LeaseUseIndividualTaxCodes, 0) AS LeaseUseIndividualTaxCodes, qc.Amount, ISNULL(qc.ProrateBillNow, 0) AS ProrateBillNow,
        ISNULL(qc.ProrateBillNowOverages, 0) AS ProrateBillNowOverages, ISNULL(qc.UseIndividualTaxCodes, 0) AS UseIndividualTaxCodes, qc.TaxCodeID,
        qc.TaxExemptCodeID, qc.Taxable, qc.ContractStatusID, ISNULL(qc.Accrual, 0) AS Accrual, qc.OuterMinCutoffDate, qc.CreatorID, qc.UpdatorID,
        qc.Status, qc.AccumulatedCopies, qc.OverageAmount, qc.ContractAdjBaseAmount, qc.ContractAdjOverageAmount, qc.LastUpdate, c.ContractNumber, c.StartDate, c.ExpDate, ISNULL(c.IssueCredit, 0) AS IssueCredit, c.BaseBilledThruDate, c.OverageBilledThruDate,
        c.OverageBillingStartDate, c.BaseBillingStartDate, bbc.Years * 12 + bbc.Months AS BaseCycleMonths, bbc.Days AS BaseCycleDays,
        obc.Years * 12 + obc.Months AS OverageCycleMonths, obc.Days AS OverageCycleDays, ISNULL(qc.AllBaseCyclesBilled, qc.BaseCyclesBilled) AS AllBaseCyclesBilled,
        0 AS IsBaseBillingWithSeparateOvgBillToBilling, NULL AS OvgBillToOverageFromDate, NULL AS OvgBillToOverageToDate,
        adj.BaseRate AS ContractAdjBaseRate, adj.BasePercent AS ContractAdjBasePercent, adj.BaseMinimumFee AS ContractAdjBaseMinimumFee,
        adj.BaseMaximumFee AS ContractAdjBaseMaximumFee, adj.OverageRate AS ContractAdjOverageRate, adj.OveragePercent AS ContractAdjOveragePercent,
        adj.OverageMinimumFee AS ContractAdjOverageMinimumFee, adj.OverageMaximumFee AS ContractAdjOverageMaximumFee, c.UseContractMinimum AS UseContractMinimums
    FROM SCQBillingContracts qc INNER JOIN SCContracts c ON c.ContractID = qc.ContractID
        LEFT JOIN SCBillingCycles bbc ON bbc.BillingCycleID = c.BaseBillingCycleID
        LEFT JOIN SCBillingCycles obc ON obc.BillingCycleID = c.OverageBillingCycleID
        LEFT JOIN SCContractAdjustmentCodes adj ON adj.ContractAdjCodeID = qc.ContractAdjCodeID
    WHERE qc.BillingID = @vi_BillingID ORDER BY qc.ContractDetailID;
    SELECT * FROM SCQBillingContractBaseCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, CycleChargeDetailID;
    SELECT * FROM SCQBillingContractMiscCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, BillingContractMiscChargeID;
    SELECT * FROM SCQBillingContractMiscChargeCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, CycleChargeDetailID;
    SELECT * FROM SCQBillingEquipments WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, EquipmentDetailID;
    SELECT * FROM SCQBillingEquipmentBaseCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, EquipmentDetailID, CycleChargeDetailID;
    SELECT * FROM SCQBillingEquipmentMiscCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, EquipmentDetailID;
    SELECT * FROM SCQBillingEquipmentMiscChargeCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, EquipmentDetailID, CycleChargeDetailID;
    SELECT * FROM SCQBillingMeterGroups WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, BillingMeterGroupID;
    SELECT * FROM SCQBillingMeterGroupBaseCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, MeterGroupDetailID, CycleChargeDetailID;
    SELECT * FROM SCQBillingMeterGroupOverageCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, MeterGroupDetailID, CycleChargeDetailID;
    SELECT * FROM SCQBillingMeterGroupOverageCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, MeterGroupDetailID, OverageFromDate;
    SELECT * FROM SCQBillingMeterGroupOverages WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, MeterGroupDetailID, RangeEnding;
    -- the queued meters with their readings: the copies between the begin and end readings, less the credits given in between
    SELECT m.*, br.Actual AS BeginMeterActual, bg.ReadingDate AS BeginMeterDate, er.Actual AS EndMeterActual, eg.ReadingDate AS EndMeterDate,
        er.Actual - ISNULL(br.Actual, 0) AS DifferenceCopies, cr.Credits AS CreditCopies, er.Actual - ISNULL(br.Actual, 0) - ISNULL(cr.Credits, 0) AS CountedCopies,
        ISNULL(cdm.ProrateStartAutoCalculate, 0) AS ProrateStartAutoCalculate, cdm.StartCoveredCopies, cdm.ProrateStartCoveredCopies,
        ISNULL(cdm.ProrateEndAutoCalculate, 0) AS ProrateEndAutoCalculate, cdm.EndCoveredCopies, cdm.ProrateEndCoveredCopies,
        (SELECT TOP 1 h.BeginMeterActual FROM SCBillingMeters h WHERE h.MeterID = m.MeterID ORDER BY h.BillingMeterID) AS FirstBilledMeterReadingActual,
        (SELECT TOP 1 hg.ReadingDate FROM SCBillingMeters h INNER JOIN MTMeterReadings hr ON hr.MeterReadingID = h.BeginMeterReadingID
            INNER JOIN MTMeterReadingGroups hg ON hg.MeterReadingGroupID = hr.MeterReadingGroupID
            WHERE h.MeterID = m.MeterID ORDER BY h.BillingMeterID) AS FirstBilledMeterReadingDate,
        (SELECT TOP 1 h.EndMeterActual FROM SCBillingMeters h WHERE h.MeterID = m.MeterID ORDER BY h.BillingMeterID DESC) AS LastBilledMeterReadingActual,
        (SELECT TOP 1 h.EndMeterReadingDate FROM SCBillingMeters h WHERE h.MeterID = m.MeterID ORDER BY h.BillingMeterID DESC) AS LastBilledMeterReadingDate
    FROM SCQBillingMeters m
        LEFT JOIN MTMeterReadings br ON br.MeterReadingID = m.BeginMeterReadingID
        LEFT JOIN MTMeterReadingGroups bg ON bg.MeterReadingGroupID = br.MeterReadingGroupID
        LEFT JOIN MTMeterReadings er ON er.MeterReadingID = m.EndMeterReadingID
        LEFT JOIN MTMeterReadingGroups eg ON eg.MeterReadingGroupID = er.MeterReadingGroupID
        LEFT JOIN (SELECT r.MeterID, g.ReadingDate, SUM(ISNULL(r.Credits, 0)) AS Credits FROM MTMeterReadings r
            INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID GROUP BY r.MeterID, g.ReadingDate) cr
            ON cr.MeterID = m.MeterID AND cr.ReadingDate > bg.ReadingDate AND cr.ReadingDate <= eg.ReadingDate
        LEFT JOIN SCContractDetailMeters cdm ON cdm.ContractDetailID = m.SCContractDetailID AND cdm.MeterID = m.MeterID
    WHERE m.BillingID = @vi_BillingID ORDER BY m.ContractDetailID, m.MeterGroupDetailID, m.MeterDetailID;
    SELECT * FROM SCQBillingMeterBaseCycleCharges WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID, MeterDetailID;
    SELECT q.ContractDetailID, q.MeterGroupDetailID, q.MeterDetailID, h.BaseFromDate, h.BaseToDate, h.DistBilledCoveredCopies, h.DistBaseAmount
    FROM SCQBillingMeters q INNER JOIN SCBillingMeterBaseCycleCharges h ON h.BillingMeterID = q.BillingMeterID
    WHERE q.BillingID = @vi_BillingID ORDER BY q.ContractDetailID, q.MeterGroupDetailID, q.MeterDetailID;
    SELECT * FROM SCQBillingContractOverageMinimums WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID;
    SELECT * FROM SCQBillingContractOverageMinimumDistributions WHERE BillingID = @vi_BillingID ORDER BY ContractDetailID;
END
GO
CREATE PROCEDURE SC_ContractsBilling @dtBilling datetime, @tmpTableName varchar(255)
AS
BEGIN
    DECLARE @sql varchar(max);
    DECLARE @d varchar(30);
    SET @d = '''' + CONVERT(varchar(30), @dtBilling, 120) + '''';
    -- the chosen active contracts (their IDs sit in the caller's work table) grouped by bill-to; the base cycle [last, next billing
    -- date) is due once its start (its end when billed in arrears), brought forward by the pre-billing months and days, has come,
    -- the overage once its next billing date has
    SET @sql = 'SELECT v.*, CASE WHEN v.BaseNextBillingDate IS NOT NULL AND DATEADD(month, -v.BasePreBillingNoMonths, DATEADD(day, '
        + '-v.BasePreBillingNoDays, CASE WHEN v.BaseArrears = 1 THEN v.BaseNextBillingDate ELSE v.BaseLastBillingDate END)) <= ' + @d
        + ' THEN 1 ELSE 0 END AS BillBase, '
        + 'CASE WHEN v.OverageNextBillingDate IS NOT NULL AND v.OverageNextBillingDate <= ' + @d + ' THEN 1 ELSE 0 END AS BillOverage '
        + 'FROM v_SCContractBillingData v INNER JOIN ' + @tmpTableName + ' t ON t.ContractID = v.ContractID '
        + 'WHERE v.Active = 1 ORDER BY v.BillToID, v.GroupInvoices, v.ContractID';
    EXEC (@sql);
END
GO
CREATE PROCEDURE SC_Accruals @vd_Date datetime, @vs_TempTable varchar(255)
AS
BEGIN
    DECLARE @sql varchar(max);
    -- the chosen active contracts that accrue, grouped by customer and bill-to
    SET @sql = 'SELECT v.* FROM v_SCContractBillingData v INNER JOIN ' + @vs_TempTable + ' t ON t.ContractID = v.ContractID '
        + 'WHERE v.Active = 1 AND v.Accrual = 1 ORDER BY v.CustomerID, v.BillToID, v.ContractID';
    EXEC (@sql);
END
GO
CREATE PROCEDURE SC_EstimateMeterReadings @vs_UserID varchar(50), @vi_MeterSourceID int, @vi_NumberOfAllowedEstimatesInARow int = 0,
    @vi_MinDaysOfHistory int = 0, @vi_PrefDaysOfHistory int = 0, @vi_MaxDaysOfHistory int = 0, @vi_MaxDaysBetweenBillingDateAndLastReading int = 0,
    @vs_QBillingMetersWhere varchar(4000) = '', @ri_NumberOfMeterReadingsInserted int = 0 OUTPUT
AS
BEGIN
    DECLARE @Row int;
    DECLARE @MeterID int;
    DECLARE @EquipmentID int;
    DECLARE @ToDate datetime;
    DECLARE @PrevDate datetime;
    DECLARE @PrevDisplay float;
    DECLARE @PrevActual float;
    DECLARE @Avg float;
    DECLARE @Est float;
    DECLARE @GroupID int;
    DECLARE @ReadingID int;
    SET @ri_NumberOfMeterReadingsInserted = 0;
    -- queued meters without an ending reading get one estimated from the meter's monthly average
    SET @Row = (SELECT MIN(BillingMeterID) FROM SCQBillingMeters WHERE EndMeterReadingID IS NULL);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @MeterID = q.MeterID, @EquipmentID = q.EquipmentID, @ToDate = ISNULL(q.OverageToDate, GETDATE()) FROM SCQBillingMeters q WHERE q.BillingMeterID = @Row;
        SET @PrevDate = NULL;
        SELECT TOP 1 @PrevDate = g.ReadingDate, @PrevDisplay = r.Display, @PrevActual = r.Actual
        FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
        WHERE r.MeterID = @MeterID AND r.IsValid = 1 AND r.OverriddenByID IS NULL AND g.ReadingDate <= @ToDate
        ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC;
        SELECT @Avg = CASE WHEN ISNULL(AvgMonthlyVolume3Mo, 0) > 0 THEN AvgMonthlyVolume3Mo WHEN ISNULL(AvgMonthlyVolume6Mo, 0) > 0
            THEN AvgMonthlyVolume6Mo ELSE ISNULL(AvgMonthlyVolumeInstall, 0) END FROM MTMeters WHERE MeterID = @MeterID;
        IF @PrevDate IS NOT NULL AND @PrevDate < @ToDate
        BEGIN
            SET @Est = ROUND(DATEDIFF(day, @PrevDate, @ToDate) * @Avg / 30.25, 0);
            INSERT INTO MTMeterReadingGroups (EquipmentID, MeterSourceID, ReadingDate, IsValid, UsedByWarranty, CreatorID, UpdatorID, CreateDate, LastUpdate)
            VALUES (@EquipmentID, @vi_MeterSourceID, @ToDate, 1, 0, @vs_UserID, @vs_UserID, GETDATE(), GETDATE());
            SET @GroupID = SCOPE_IDENTITY();
            INSERT INTO MTMeterReadings (MeterReadingGroupID, MeterID, Display, Actual, IsValidForBilling, IsEstimate, IsOverEstimate, WasReset, ResetValue,
                IsRollOver, IsValid, WasRequired, CreatorID, UpdatorID, CreateDate, LastUpdate)
            VALUES (@GroupID, @MeterID, @PrevDisplay + @Est, @PrevActual + @Est, 1, 1, 0, 0, 0, 0, 1, 0, @vs_UserID, @vs_UserID, GETDATE(), GETDATE());
            SET @ReadingID = SCOPE_IDENTITY();
            UPDATE SCQBillingMeters SET EndMeterReadingID = @ReadingID WHERE BillingMeterID = @Row;
            SET @ri_NumberOfMeterReadingsInserted = @ri_NumberOfMeterReadingsInserted + 1;
        END
        SET @Row = (SELECT MIN(BillingMeterID) FROM SCQBillingMeters WHERE EndMeterReadingID IS NULL AND BillingMeterID > @Row);
    END
END
GO
CREATE PROCEDURE SC_Billing_LoadForPhase1_GetBillingContractData @vi_ContractID int, @vd_SQLMinDate datetime = NULL, @vd_OuterMinCutoffDate datetime = NULL,
    @vd_OuterMaxCutoffDate datetime = NULL, @vd_OuterMinCutoffDateWithTolerance datetime = NULL, @vd_OuterMaxCutoffDateWithTolerance datetime = NULL,
    @vd_BaseLastBillingDate datetime = NULL, @vd_OverageLastBillingDate datetime = NULL, @vd_BaseLastAccrualDate datetime = NULL, @vi_LeaseID int = NULL,
    @vi_MiscChargeBillFrequencyID int = NULL, @vb_DoBase bit = 1, @vb_DoOverage bit = 1, @vb_BillForServices bit = 0, @vb_Mode int = 0
AS
BEGIN
    -- The sets in the order SCBillings.BillOrAccrueContract reads them. A line's index is its place (from 1) in set 5, a meter
    -- group's its place in set 8. Schedule types (ScheduleTypeEnum): 1 contract base, 2 contract overage, 3 line base,
    -- 4 group overage, 5 contract meter-group base, 6 group base.
    -- 1-3: the contract's base, overage and meter-group base rate schedules
    SELECT s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits, s.BeginDate, 0 AS CycleMethod, NULL AS CycleFromDate, NULL AS CycleToDate,
        NULL AS NonAdjustedCycleFromDate, NULL AS NonAdjustedCycleToDate, c.BaseRatePeriod, ISNULL(c.BaseRatePeriodType, 1) AS BaseRatePeriodType,
        NULL AS BaseAmount, NULL AS BillingStartDate, 0 AS OpeningBalanceAdjustment
    FROM SCContractScheduleRates s INNER JOIN SCContracts c ON c.ContractID = s.ContractID
    WHERE s.ContractID = @vi_ContractID AND s.ScheduleType = 1 ORDER BY s.BeginDate, s.DetailID;
    SELECT s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits, s.BeginDate, 0 AS CycleMethod
    FROM SCContractScheduleRates s WHERE s.ContractID = @vi_ContractID AND s.ScheduleType = 2 ORDER BY s.BeginDate, s.DetailID;
    SELECT s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits, s.BeginDate, 0 AS CycleMethod
    FROM SCContractScheduleRates s WHERE s.ContractID = @vi_ContractID AND s.ScheduleType = 5 ORDER BY s.BeginDate, s.DetailID;
    -- 4: contract misc charges, at the customer's address
    SELECT m.MiscChargeID, m.ChargeCodeID, cc.MiscChargeCode, m.Description, m.Quantity, m.Rate, m.BranchID, ISNULL(m.BillingEnabled, 0) AS BillingEnabled,
        m.BillWithID, m.BillFrequencyID, m.BillStartDate, m.BillEndDate, cc.GLID, cc.DeptID, ISNULL(m.Method, 0) AS Method, m.PercentMinimumAmount,
        m.PercentMaximumAmount, m.DivisionID, m.TaxCodeID, ISNULL(cc.TaxFlagID, 0) AS TaxFlagID, ISNULL(cc.TaxFlag, 0) AS TaxFlag, c.CustomerID AS LocationID,
        cu.Address, cu.City, cu.State, cu.Zip, cu.County, cu.Country, ISNULL(m.OverrideTaxable, 0) AS OverrideTaxable, m.TaxExemptCodeID, m.Taxable
    FROM SCContractMiscCharges m INNER JOIN SCContracts c ON c.ContractID = m.ContractID
        LEFT JOIN ARCustomers cu ON cu.CustomerID = c.CustomerID
        LEFT JOIN SCContractMiscChargeCodes cc ON cc.MiscChargeCodeID = m.ChargeCodeID
    WHERE m.ContractID = @vi_ContractID ORDER BY m.MiscChargeID;
    -- 5: the lines, in line order, with the dates each was billed and accrued through
    SELECT d.EquipmentID, e.EquipmentNumber, ISNULL(d.DetailInstance, 0) AS DetailInstance, d.ItemID, ISNULL(i.Description, d.Description) AS Description,
        i.Item AS ItemNumber, e.ItemID AS EquipmentItemID, ISNULL(d.ContractDetailTypeID, 1) AS ContractDetailTypeID, d.ParentContractDetailID,
        d.ContractDetailID, d.BaseDistributionCodeID AS DistCodeID, d.LocationID, d.Address, d.City, d.State, d.Zip, d.Country,
        d.LocationRemarks AS LocationNotes, d.TaxCodeID, ISNULL(d.OverrideTaxable, 0) AS OverrideTaxable, d.TaxExemptCodeID, d.Taxable, d.BranchID,
        d.DivisionID, d.ContractLeaseDetailID AS ContractLeaseID, ISNULL(d.LeaseRate, 0) AS LeaseAmount, d.BaseDistributionCodeID,
        ISNULL(d.Quantity, 1) AS Quantity, d.UnitBaseRate, d.BaseRate, ISNULL(d.UnearnedBalance, 0) AS UnearnedBalance, d.StartDate, d.BillStartDate,
        d.EndDate, d.BillEndDate, ISNULL(d.ProrateStartAutoCalc, 0) AS ProrateStartAutoCalc, ISNULL(d.ProrateEndAutoCalc, 0) AS ProrateEndAutoCalc,
        d.NextBaseScheduleDetailID,
        (SELECT MAX(s.BeginDate) FROM SCContractScheduleRates s WHERE s.ContractID = d.ContractID AND s.ScheduleType = 3
            AND s.ParentDetailID = d.ContractDetailID) AS MaxBaseScheduleDate, NULL AS MaxBaseScheduleDate_CycleOf,
        ISNULL(d.ProrateStartAmount, 0) AS ProrateStartAmount, ISNULL(d.ProrateEndAmount, 0) AS ProrateEndAmount,
        (SELECT MAX(be.BaseToDate) FROM SCBillingEquipments be INNER JOIN SCBillingContracts b ON b.InvoiceID = be.InvoiceID
            AND b.ContractDetailID = be.ContractDetailID WHERE be.SCContractDetailID = d.ContractDetailID AND b.Void = 0) AS BaseBilledThruDate,
        d.BaseBilledThruDateInitial,
        (SELECT MAX(ae.BaseToDate) FROM SCAccrualEquipments ae WHERE ae.SCContractDetailID = d.ContractDetailID) AS BaseAccruedThruDate,
        d.BaseAccruedThruDateInitial,
        (SELECT MAX(be.OverageToDate) FROM SCBillingEquipments be INNER JOIN SCBillingContracts b ON b.InvoiceID = be.InvoiceID
            AND b.ContractDetailID = be.ContractDetailID WHERE be.SCContractDetailID = d.ContractDetailID AND b.Void = 0) AS OverageBilledThruDate,
        d.OverageBilledThruDateInitial, e.WarrantyDate, d.BillCodeID, sla.ServiceHourCodeID,
        ISNULL(d.CombineWithParentBaseAmount, 0) AS CombineWithParentBaseAmount, d.SubLeaseMajor, d.SubLeaseMinor, d.LeasePaymentStartDate,
        d.LeasePaymentEndDate, d.LeaseFinancedAmount, d.LeasePaymentAmount, d.LeaseInterestRate, d.LeasePrincipalBalance, d.LeaseTerm, d.LeaseRate,
        ISNULL(d.UnearnedLeaseBalance, 0) AS UnearnedLeaseBalance, ISNULL(d.UnearnedInterestBalance, 0) AS UnearnedInterestBalance,
        ISNULL(d.UnearnedLeasePostTermBalance, 0) AS UnearnedLeasePostTermBalance
    FROM SCContractDetails d
        LEFT JOIN SCEquipments e ON e.EquipmentID = d.EquipmentID
        LEFT JOIN ICItems i ON i.ItemID = ISNULL(d.ItemID, e.ItemID)
        LEFT JOIN SCSLACodes sla ON sla.SLACodeID = d.SLACodeID
    WHERE d.ContractID = @vi_ContractID ORDER BY d.ContractDetailID;
    -- 6: the lines' base rate schedules
    SELECT (SELECT COUNT(*) FROM SCContractDetails d2 WHERE d2.ContractID = d.ContractID AND d2.ContractDetailID <= d.ContractDetailID) AS BillingEquipmentIndex,
        s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits, s.BeginDate, 0 AS CycleMethod, NULL AS CycleFromDate, NULL AS CycleToDate,
        NULL AS NonAdjustedCycleFromDate, NULL AS NonAdjustedCycleToDate, c.BaseRatePeriod, ISNULL(c.BaseRatePeriodType, 1) AS BaseRatePeriodType,
        NULL AS BaseAmount, NULL AS BillingStartDate, 1 AS DistCodeDetailTypeID, NULL AS PrincipalAmount, NULL AS InterestAmount,
        0 AS OpeningBalanceAdjustment
    FROM SCContractScheduleRates s INNER JOIN SCContractDetails d ON d.ContractDetailID = s.ParentDetailID
        INNER JOIN SCContracts c ON c.ContractID = d.ContractID
    WHERE d.ContractID = @vi_ContractID AND s.ScheduleType = 3 ORDER BY d.ContractDetailID, s.BeginDate;
    -- 7: the lines' misc charges
    SELECT (SELECT COUNT(*) FROM SCContractDetails d2 WHERE d2.ContractID = d.ContractID AND d2.ContractDetailID <= d.ContractDetailID) AS BillingEquipmentIndex,
        m.MiscChargeID, m.ChargeCodeID, cc.MiscChargeCode, m.Description, m.Quantity, m.Rate, ISNULL(m.BillingEnabled, 0) AS BillingEnabled, m.BillWithID,
        m.BillFrequencyID, m.BillStartDate, m.BillEndDate, cc.GLID, cc.DeptID, ISNULL(m.Method, 0) AS Method, m.PercentMinimumAmount, m.PercentMaximumAmount,
        m.BranchID, m.DivisionID, m.TaxCodeID, ISNULL(m.OverrideTaxable, 0) AS OverrideTaxable, m.TaxExemptCodeID, m.Taxable,
        ISNULL(cc.TaxFlagID, 0) AS TaxFlagID, ISNULL(cc.TaxFlag, 0) AS TaxFlag, d.LocationID, d.Address, d.City, d.State, d.Zip, '' AS County, d.Country
    FROM SCContractDetailMiscCharges m INNER JOIN SCContractDetails d ON d.ContractDetailID = m.ContractDetailID
        LEFT JOIN SCContractMiscChargeCodes cc ON cc.MiscChargeCodeID = m.ChargeCodeID
    WHERE d.ContractID = @vi_ContractID ORDER BY d.ContractDetailID, m.MiscChargeID;
    -- 8: meter groups
    SELECT g.ContractID, g.ContractMeterGroupID, g.ContractMeterGroup, g.Description, g.ApplyToExpiration, g.OverageTypeID, g.BaseDistributionCodeID,
        ISNULL(g.BillMeterGroupBaseAmount, 0) AS BillMeterGroupBaseAmount, ISNULL(g.BilledCoveredCopiesBalance, 0) AS BilledCoveredCopiesBalance,
        g.NextCoveredCopies, g.NextCoveredCopiesDate, ISNULL(g.CoveredCopiesPer, 0) AS CoveredCopiesPer, ISNULL(g.BaseRatePerCopy, 0) AS BaseRatePerCopy,
        ISNULL(g.RoundBaseAmountDigits, 0) AS RoundBaseAmountDigits, ISNULL(g.UnearnedBalance, 0) AS UnearnedBalance, g.OverageBillingCycleID,
        g.OverageLastBillingDate, g.OverageNextBillingDate, ISNULL(g.OverageMethodID, 0) AS OverageMethodID, g.UseOverages, g.CoveredCopies, g.CreditRate,
        g.NextBaseScheduleDetailID, g.NextBaseIncreaseDate, g.NextOvgScheduleDetailID, g.NextOvgIncreaseDate,
        (SELECT MAX(s.BeginDate) FROM SCContractScheduleRates s WHERE s.ContractID = g.ContractID AND s.ScheduleType = 4
            AND s.ParentDetailID = g.ContractMeterGroupID) AS MaxOvgScheduleDate,
        (SELECT MAX(s.BeginDate) FROM SCContractScheduleRates s WHERE s.ContractID = g.ContractID AND s.ScheduleType = 6
            AND s.ParentDetailID = g.ContractMeterGroupID) AS MaxBaseScheduleDate, g.ApplyToMinimumBilling
    FROM SCContractMeterGroups g WHERE g.ContractID = @vi_ContractID ORDER BY g.ContractMeterGroupID;
    -- 9: the groups' overage ranges
    SELECT (SELECT COUNT(*) FROM SCContractMeterGroups g2 WHERE g2.ContractID = g.ContractID AND g2.ContractMeterGroupID <= g.ContractMeterGroupID) AS BillingMeterGroupIndex,
        o.OverageDetailID, o.Rate, o.RangeEnding
    FROM SCContractMeterGroupOverages o INNER JOIN SCContractMeterGroups g ON g.ContractMeterGroupID = o.ContractMeterGroupID
    WHERE g.ContractID = @vi_ContractID ORDER BY g.ContractMeterGroupID, o.OverageDetailID;
    -- 10-11: the groups' overage and base rate schedules
    SELECT (SELECT COUNT(*) FROM SCContractMeterGroups g2 WHERE g2.ContractID = g.ContractID AND g2.ContractMeterGroupID <= g.ContractMeterGroupID) AS BillingMeterGroupIndex,
        s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits, s.BeginDate, 0 AS CycleMethod
    FROM SCContractScheduleRates s INNER JOIN SCContractMeterGroups g ON g.ContractMeterGroupID = s.ParentDetailID
    WHERE g.ContractID = @vi_ContractID AND s.ContractID = @vi_ContractID AND s.ScheduleType = 4 ORDER BY g.ContractMeterGroupID, s.BeginDate;
    SELECT (SELECT COUNT(*) FROM SCContractMeterGroups g2 WHERE g2.ContractID = g.ContractID AND g2.ContractMeterGroupID <= g.ContractMeterGroupID) AS BillingMeterGroupIndex,
        s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits, s.BeginDate, 0 AS CycleMethod, 0 AS OpeningBalanceAdjustment
    FROM SCContractScheduleRates s INNER JOIN SCContractMeterGroups g ON g.ContractMeterGroupID = s.ParentDetailID
    WHERE g.ContractID = @vi_ContractID AND s.ContractID = @vi_ContractID AND s.ScheduleType = 6 ORDER BY g.ContractMeterGroupID, s.BeginDate;
    -- 12: the groups' meters
    SELECT (SELECT COUNT(*) FROM SCContractMeterGroups g2 WHERE g2.ContractID = @vi_ContractID AND g2.ContractMeterGroupID <= dm.ContractMeterGroupID) AS BillingMeterGroupIndex,
        (SELECT COUNT(*) FROM SCContractDetails d2 WHERE d2.ContractID = @vi_ContractID AND d2.ContractDetailID <= dm.ContractDetailID) AS BillingEquipmentIndex,
        dm.MeterID, mt.MeterType, m.Description AS MeterDescription, dm.EquipmentID, dm.ContractDetailID, dm.ActualMonthlyVolume,
        ISNULL(dm.ExpectedMonthlyVolume, m.TargetMonthlyVolume) AS ExpectedMonthlyVolume, dm.StartCoveredCopies,
        ISNULL(dm.ProrateStartAutoCalculate, 0) AS ProrateStartAutoCalculate, dm.ProrateStartCoveredCopies, dm.EndCoveredCopies,
        ISNULL(dm.ProrateEndAutoCalculate, 0) AS ProrateEndAutoCalculate, dm.ProrateEndCoveredCopies, dm.BilledCoveredCopiesBalance,
        0 AS UnearnedBalance, 0 AS UnearnedCoveredCopiesBalance
    FROM SCContractDetailMeters dm INNER JOIN SCContractMeterGroups g ON g.ContractMeterGroupID = dm.ContractMeterGroupID
        INNER JOIN MTMeters m ON m.MeterID = dm.MeterID LEFT JOIN MTMeterTypes mt ON mt.MeterTypeID = m.MeterTypeID
    WHERE g.ContractID = @vi_ContractID AND ISNULL(dm.Active, 1) = 1 ORDER BY dm.ContractMeterGroupID, dm.ContractDetailID, dm.MeterID;
    -- 13: the overage cycles already billed on the groups
    SELECT (SELECT COUNT(*) FROM SCContractMeterGroups g2 WHERE g2.ContractID = @vi_ContractID AND g2.ContractMeterGroupID <= bg.ContractMeterGroupID) AS BillingMeterGroupIndex,
        oc.OverageFromDate, oc.OverageToDate, oc.CoveredCopies, oc.NonAdjustedCoveredCopies
    FROM SCBillingMeterGroupOverageCycleCharges oc INNER JOIN SCBillingMeterGroups bg ON bg.BillingMeterGroupID = oc.BillingMeterGroupID
    WHERE bg.ContractID = @vi_ContractID ORDER BY bg.ContractMeterGroupID, oc.OverageFromDate;
    IF @vb_Mode = 2
    BEGIN
        -- 14-16 (accrual only): base billed in cycles starting after the last accrual, for the contract and for each line, and the
        -- meters' billed base cycles
        SELECT SUM(cc.BaseAmount) AS BilledBaseAmount, MIN(cc.BaseFromDate) AS MinBaseFromDate
        FROM SCBillingContractBaseCycleCharges cc
            INNER JOIN SCBillingContracts b ON b.InvoiceID = cc.InvoiceID AND b.ContractDetailID = cc.ContractDetailID
        WHERE b.Void = 0 AND b.ContractID = @vi_ContractID AND cc.BaseFromDate > @vd_BaseLastAccrualDate;
        SELECT (SELECT COUNT(*) FROM SCContractDetails d2 WHERE d2.ContractID = @vi_ContractID AND d2.ContractDetailID <= be.SCContractDetailID) AS BillingEquipmentIndex,
            ISNULL(cc.DistCodeDetailTypeID, 1) AS DistCodeDetailTypeID, SUM(cc.BaseAmount) AS BilledBaseAmount, MIN(cc.BaseFromDate) AS MinBaseFromDate
        FROM SCBillingEquipmentBaseCycleCharges cc
            INNER JOIN SCBillingEquipments be ON be.InvoiceID = cc.InvoiceID AND be.ContractDetailID = cc.ContractDetailID
                AND be.EquipmentDetailID = cc.EquipmentDetailID
            INNER JOIN SCBillingContracts b ON b.InvoiceID = be.InvoiceID AND b.ContractDetailID = be.ContractDetailID
        WHERE b.Void = 0 AND b.ContractID = @vi_ContractID AND cc.BaseFromDate > @vd_BaseLastAccrualDate
        GROUP BY be.SCContractDetailID, ISNULL(cc.DistCodeDetailTypeID, 1) ORDER BY be.SCContractDetailID;
        SELECT (SELECT COUNT(*) FROM SCContractMeterGroups g2 WHERE g2.ContractID = @vi_ContractID AND g2.ContractMeterGroupID <= bg.ContractMeterGroupID) AS BillingMeterGroupIndex,
            (SELECT COUNT(*) FROM SCContractDetailMeters m2 WHERE m2.ContractMeterGroupID = bg.ContractMeterGroupID AND ISNULL(m2.Active, 1) = 1
                AND (m2.ContractDetailID < bm.SCContractDetailID OR (m2.ContractDetailID = bm.SCContractDetailID AND m2.MeterID <= bm.MeterID))) AS BillingMeterIndex,
            cc.BaseFromDate, cc.BaseToDate, ISNULL(cc.DistBilledCoveredCopies, 0) AS DistBilledCoveredCopies, ISNULL(cc.DistBaseAmount, 0) AS DistBaseAmount
        FROM SCBillingMeterBaseCycleCharges cc INNER JOIN SCBillingMeters bm ON bm.BillingMeterID = cc.BillingMeterID
            INNER JOIN SCBillingMeterGroups bg ON bg.BillingMeterGroupID = bm.BillingMeterGroupID
        WHERE bg.ContractID = @vi_ContractID ORDER BY bg.ContractMeterGroupID, bm.SCContractDetailID, bm.MeterID, cc.BaseFromDate;
    END
    -- the contract's overage minimum, its amounts and the groups each amount covers
    SELECT ContractID, MinimumTypeID FROM SCContractOverageMinimums WHERE ContractID = @vi_ContractID AND ISNULL(Active, 1) = 1;
    SELECT ContractID, DetailID, ISNULL(Amount, 0) AS Amount FROM SCContractOverageMinimumDetails WHERE ContractID = @vi_ContractID ORDER BY DetailID;
    SELECT ContractID, DetailID, MeterGroupID FROM SCContractOverageMinimumMeterGroups WHERE ContractID = @vi_ContractID ORDER BY DetailID, MeterGroupID;
END
GO
