CREATE PROCEDURE IC_PostJournal @vi_JournalID int
AS
BEGIN
    DECLARE @Type varchar(5);
    DECLARE @Number varchar(50);
    DECLARE @Date datetime;
    DECLARE @Period int;
    DECLARE @TransTypeID int;
    DECLARE @Description varchar(255);
    DECLARE @User varchar(50);
    DECLARE @Row int;
    DECLARE @DetailID int;
    DECLARE @ItemID int;
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @StockTypeID int;
    DECLARE @Serial varchar(50);
    DECLARE @Qty float;
    DECLARE @Cost money;
    DECLARE @Total money;
    DECLARE @DatePeriod int, @GLJournalID int, @InvGLID int, @InvDeptID int, @GLID int, @DeptID int, @ICGLID int, @BranchID int, @DivisionID int,
        @GroupID int, @BinICGLID int, @BinBranchID int, @BinDivisionID int, @BinGroupID int;
    SELECT @Type = Type, @Number = JournalNumber, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
        @User = CreatorID
    FROM ICJournal WHERE JournalID = @vi_JournalID;
    SET @Row = (SELECT MIN(JournalDetailBinID) FROM ICJournalDetailBins WHERE JournalID = @vi_JournalID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @WarehouseID = b.WarehouseID, @BinID = b.BinID, @StockTypeID = d.StockTypeID,
            @Serial = d.SerialNumber, @Qty = b.Quantity, @Cost = d.Cost, @InvGLID = d.InventoryGLID, @InvDeptID = d.InventoryDeptID, @GLID = d.GLID,
            @DeptID = d.DeptID, @ICGLID = d.IntercompanyGLID, @BranchID = ISNULL(d.BranchID, b.BranchID), @DivisionID = ISNULL(d.DivisionID, b.DivisionID),
            @GroupID = ISNULL(d.BalanceSheetGroupID, b.BalanceSheetGroupID), @BinICGLID = b.IntercompanyGLID, @BinBranchID = b.BranchID,
            @BinDivisionID = b.DivisionID, @BinGroupID = b.BalanceSheetGroupID
        FROM ICJournalDetailBins b INNER JOIN ICJournalDetails d ON d.JournalID = b.JournalID AND d.DetailID = b.DetailID
        WHERE b.JournalDetailBinID = @Row;
        IF @Type = 'CA'
        BEGIN
            EXEC IC_AdjustCost @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @Cost, @vd_Date = @Date, @vi_Period = @Period,
                @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_JournalID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
                @vs_Description = @Description, @vs_UserID = @User;
            SET @Total = ROUND(@Qty * @Cost, 2);
        END
        ELSE
        BEGIN
            IF @Qty < 0 AND ISNULL(@Cost, 0) = 0 SET @Cost = NULL;
            EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @Cost, @vd_Date = @Date, @vi_Period = @Period,
                @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_JournalID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
                @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        END
        -- the ledger: the stock's account at the bin's branch against the line's account (the line's branch, else the bin's);
        -- a bin of another balance sheet group is settled through the intercompany accounts that the save put on bin and line
        IF ISNULL(@Total, 0) <> 0 AND @InvGLID > 0 AND @GLID > 0
        BEGIN
            IF @GLJournalID IS NULL
                EXEC GL_PostJournal @vs_UserID = @User, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'I/C',
                    @vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @ri_JournalID = @GLJournalID OUTPUT,
                    @vi_TransTypeID = @TransTypeID;
            INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
            SELECT @GLJournalID, @Row * 10 + n, @Description, GLID, DeptID, BranchID, DivisionID, GroupID, Amount, @User FROM (
                SELECT 1 n, @InvGLID GLID, @InvDeptID DeptID, @BinBranchID BranchID, @BinDivisionID DivisionID, @BinGroupID GroupID, @Total Amount
                UNION ALL SELECT 2, @GLID, @DeptID, @BranchID, @DivisionID, @GroupID, -@Total
                UNION ALL SELECT 3, @BinICGLID, NULL, @BinBranchID, @BinDivisionID, @BinGroupID, -@Total
                UNION ALL SELECT 4, @ICGLID, NULL, @BranchID, @DivisionID, @GroupID, @Total) l
            WHERE n < 3 OR (@BinGroupID <> @GroupID AND @BinICGLID IS NOT NULL AND @ICGLID IS NOT NULL);
        END
        SET @Row = (SELECT MIN(JournalDetailBinID) FROM ICJournalDetailBins WHERE JournalID = @vi_JournalID AND JournalDetailBinID > @Row);
    END
    UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @GLJournalID
        AND d.GLID = GLAccounts.AccountID), 0)
    WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @GLJournalID);
END
GO
