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
    -- earned revenue comes off the contracts' unearned balances
    UPDATE SCContractDetails SET UnearnedBalance = ISNULL(UnearnedBalance, 0) - ISNULL((SELECT SUM(ISNULL(a.BaseAmount, 0) - ISNULL(a.DiscAmount, 0))
            FROM SCAccrualContracts a WHERE a.AccrualID = @vi_AccrualID AND a.ContractDetailID = SCContractDetails.ContractDetailID), 0)
    WHERE ContractDetailID IN (SELECT ContractDetailID FROM SCAccrualContracts WHERE AccrualID = @vi_AccrualID);
    IF ISNULL(@vi_VoidID, 0) > 0
    BEGIN
        UPDATE SCAccruals SET VoidID = @vi_AccrualID WHERE AccrualID = @vi_VoidID;
        UPDATE SCAccrualContracts SET Void = 1 WHERE AccrualID = @vi_VoidID;
    END
END
GO
