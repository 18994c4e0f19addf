CREATE PROCEDURE SC_PostAccrual @vi_AccrualID int, @vi_VoidID int = NULL, @vs_AccrualNumber varchar(15) = NULL, @vi_CustomerID int = NULL,
    @vd_Date datetime = NULL, @vi_DatePeriod int = NULL, @vi_Period int = NULL, @vs_Description varchar(255) = NULL, @vs_UserID varchar(50) = NULL,
    @vb_AdjustmentType bit = 0, @vi_TransactionTypeID int = NULL
AS
BEGIN
    UPDATE SCAccruals SET AccrualNumber = ISNULL(@vs_AccrualNumber, AccrualNumber), CustomerID = ISNULL(@vi_CustomerID, CustomerID),
        Date = ISNULL(@vd_Date, Date), DatePeriod = ISNULL(@vi_DatePeriod, DatePeriod), Period = ISNULL(@vi_Period, Period),
        Description = ISNULL(@vs_Description, Description), AdjustmentType = @vb_AdjustmentType, TransactionTypeID = @vi_TransactionTypeID,
        UpdatorID = @vs_UserID
    WHERE AccrualID = @vi_AccrualID;
    -- The earned base moves from the deferred (accrual) account to revenue, and off the unearned balances: the contract's, or
    -- its lines' when the contract sums its lines' rates. A void (negative amounts) moves it back.
    DECLARE @JournalID int;
    DECLARE @Number varchar(15);
    DECLARE @Sign int;
    SET @Sign = CASE WHEN ISNULL(@vi_VoidID, 0) > 0 THEN -1 ELSE 1 END;
    SELECT @Number = LEFT(AccrualNumber, 15) FROM SCAccruals WHERE AccrualID = @vi_AccrualID;
    EXEC GL_PostJournal @vs_UserID = @vs_UserID, @vd_Date = @vd_Date, @vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period, @vs_Module = 'S/C',
        @vs_Source = 'AC', @vs_Reference = @Number, @vs_Description = @vs_Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
        @vi_TransTypeID = @vi_TransactionTypeID;
    INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
    SELECT @JournalID, ContractDetailID * 1000 + DetailID * 10 + 1, 'Accrual', AccrualGLID, AccrualDeptID, BranchID, DivisionID, BalanceSheetGroupID,
        @vi_CustomerID, @Sign * Amount, @vs_UserID
    FROM SCAccrualBases WHERE AccrualID = @vi_AccrualID AND Amount <> 0;
    INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
    SELECT @JournalID, ContractDetailID * 1000 + DetailID * 10 + 2, 'Earned', BillingGLID, BillingDeptID, BranchID, DivisionID, BalanceSheetGroupID,
        @vi_CustomerID, -@Sign * Amount, @vs_UserID
    FROM SCAccrualBases WHERE AccrualID = @vi_AccrualID AND Amount <> 0;
    INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
    SELECT @JournalID, ContractDetailID * 1000 + DetailID * 10 + 3, 'Accrual discount', AccrualDiscGLID, BranchID, DivisionID, BalanceSheetGroupID,
        @vi_CustomerID, -@Sign * DiscAmount, @vs_UserID
    FROM SCAccrualBases WHERE AccrualID = @vi_AccrualID AND ISNULL(DiscAmount, 0) <> 0 AND AccrualDiscGLID IS NOT NULL AND BillingDiscGLID IS NOT NULL;
    INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
    SELECT @JournalID, ContractDetailID * 1000 + DetailID * 10 + 4, 'Earned discount', BillingDiscGLID, BranchID, DivisionID, BalanceSheetGroupID,
        @vi_CustomerID, @Sign * DiscAmount, @vs_UserID
    FROM SCAccrualBases WHERE AccrualID = @vi_AccrualID AND ISNULL(DiscAmount, 0) <> 0 AND AccrualDiscGLID IS NOT NULL AND BillingDiscGLID IS NOT NULL;
    UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID
        AND d.GLID = GLAccounts.AccountID), 0)
    WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);
    UPDATE SCContracts SET UnearnedBalance = ISNULL(UnearnedBalance, 0) - @Sign * ISNULL((SELECT SUM(ISNULL(a.BaseAmount, 0) - ISNULL(a.DiscAmount, 0))
            FROM SCAccrualContracts a WHERE a.AccrualID = @vi_AccrualID AND a.ContractID = SCContracts.ContractID AND ISNULL(a.SumIndividualBaseRates, 0) = 0), 0)
    WHERE ContractID IN (SELECT ContractID FROM SCAccrualContracts WHERE AccrualID = @vi_AccrualID);
    UPDATE SCContractDetails SET UnearnedBalance = ISNULL(UnearnedBalance, 0) - @Sign * ISNULL((SELECT SUM(ISNULL(e.BaseAmount, 0))
            FROM SCAccrualEquipments e INNER JOIN SCAccrualContracts a ON a.AccrualID = e.AccrualID AND a.ContractDetailID = e.ContractDetailID
            WHERE e.AccrualID = @vi_AccrualID AND e.SCContractDetailID = SCContractDetails.ContractDetailID AND a.SumIndividualBaseRates = 1), 0)
    WHERE ContractDetailID IN (SELECT SCContractDetailID FROM SCAccrualEquipments WHERE AccrualID = @vi_AccrualID);
    IF ISNULL(@vi_VoidID, 0) > 0
    BEGIN
        UPDATE SCAccruals SET VoidID = @vi_AccrualID WHERE AccrualID = @vi_VoidID;
        UPDATE SCAccrualContracts SET Void = 1 WHERE AccrualID = @vi_VoidID;
    END
END
GO
