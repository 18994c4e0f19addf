CREATE PROCEDURE SC_PostQBillingToBilling @vs_UserID varchar(50), @vd_Date datetime, @vi_BillingID int, @vs_Batch varchar(15) = NULL,
        @vb_FirstTime bit = 0,
    @vi_InvoiceID int
AS
BEGIN
    -- the queued billing is kept as the billing history of its invoice
    INSERT INTO SCBillings (InvoiceID, Batch, CustomerID, BillToID, Description, Total, Tax, CreatorID, UpdatorID, CreateDate)
    SELECT @vi_InvoiceID, @vs_Batch, CustomerID, BillToID, Description, Total, Tax, @vs_UserID, @vs_UserID, GETDATE()
    FROM SCQBillings WHERE BillingID = @vi_BillingID;
    INSERT INTO SCBillingContracts (InvoiceID, ContractDetailID, ContractID, ExtendedTypeID, PONumber, BaseFromDate, BaseToDate, BaseCyclesBilled,
        BaseBillingTypeID, SumIndividualBaseRates, BaseAmount, MGBaseAmount, DiscAmount, OverageFromDate, OverageToDate, OverageCyclesBilled, Copies,
        ExpCopies, AccumulatedCopies, OverageAmount, BillForServices, BaseEarnedAmount, DiscountEarnedAmount, MinimumBalance, MinimumBilling,
        UnearnedBalance, Amount, MiscChargeAmount, MiscChargeDescription, MiscChargeDeptID, MiscChargeGLID, MiscChargeTaxFlagID, MiscChargeTaxFlag,
        MiscContinuous, MiscChargeBillCycleFlag, ContractAdjDescription, ContractAdjBaseAmount, ContractAdjBaseGLID, ContractAdjBaseDeptID,
        ContractAdjBaseTaxFlagID, ContractAdjBaseTaxFlag, ContractAdjOverageAmount, ContractAdjOverageGLID, ContractAdjOverageDeptID,
        ContractAdjOverageTaxFlagID, ContractAdjOverageTaxFlag, LeaseAmount, LeaseTaxFlagID, LeaseTaxFlag, LeaseGLID, LeaseDeptID,
        LeaseSumIndividualAmounts, LeaseUseIndividualTaxCodes, UseIndividualTaxCodes, TaxCodeID, TaxExemptCodeID, Taxable, BranchID, DivisionID,
        BalanceSheetGroupID, LeaseDivisionID, LeaseBalanceSheetGroupID, Accrual, ProrateBillNow, ProrateBillNowOverages, CreatorID, UpdatorID,
        BillingContractID)
    SELECT @vi_InvoiceID, ContractDetailID, ContractID, ExtendedTypeID, PONumber, BaseFromDate, BaseToDate, BaseCyclesBilled, BaseBillingTypeID,
        SumIndividualBaseRates, BaseAmount, MGBaseAmount, DiscAmount, OverageFromDate, OverageToDate, OverageCyclesBilled, Copies, ExpCopies,
        AccumulatedCopies, OverageAmount, BillForServices, BaseEarnedAmount, DiscountEarnedAmount, MinimumBalance, MinimumBilling, UnearnedBalance,
        Amount, MiscChargeAmount, MiscChargeDescription, MiscChargeDeptID, MiscChargeGLID, MiscChargeTaxFlagID, MiscChargeTaxFlag, MiscContinuous,
        MiscChargeBillCycleFlag, ContractAdjDescription, ContractAdjBaseAmount, ContractAdjBaseGLID, ContractAdjBaseDeptID, ContractAdjBaseTaxFlagID,
        ContractAdjBaseTaxFlag, ContractAdjOverageAmount, ContractAdjOverageGLID, ContractAdjOverageDeptID, ContractAdjOverageTaxFlagID,
        ContractAdjOverageTaxFlag, LeaseAmount, LeaseTaxFlagID, LeaseTaxFlag, LeaseGLID, LeaseDeptID, LeaseSumIndividualAmounts,
        LeaseUseIndividualTaxCodes, UseIndividualTaxCodes, TaxCodeID, TaxExemptCodeID, Taxable, BranchID, DivisionID, BalanceSheetGroupID,
        LeaseDivisionID, LeaseBalanceSheetGroupID, Accrual, ProrateBillNow, ProrateBillNowOverages, CreatorID, UpdatorID,
        BillingContractID FROM SCQBillingContracts WHERE BillingID = @vi_BillingID;
    -- the contracts take the next billing dates the queue worked out
    UPDATE SCContracts SET
        BaseNextBillingDate = ISNULL((SELECT MAX(q.NonAdjustedBaseNextBillingDate) FROM SCQBillingContracts q WHERE q.BillingID = @vi_BillingID
            AND q.ContractID = SCContracts.ContractID), BaseNextBillingDate),
        OverageNextBillingDate = ISNULL((SELECT MAX(q.NonAdjustedOverageNextBillingDate) FROM SCQBillingContracts q WHERE q.BillingID = @vi_BillingID
            AND q.ContractID = SCContracts.ContractID), OverageNextBillingDate)
    WHERE ContractID IN (SELECT ContractID FROM SCQBillingContracts WHERE BillingID = @vi_BillingID);
    EXEC SC_PostBilling @vi_InvoiceID = @vi_InvoiceID, @vs_UserID = @vs_UserID, @vd_Date = @vd_Date;
END
GO
