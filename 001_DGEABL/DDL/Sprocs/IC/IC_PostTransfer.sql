CREATE PROCEDURE IC_PostTransfer @vi_TransferID int
AS
BEGIN
    DECLARE @Number varchar(50);
    DECLARE @Date datetime;
    DECLARE @Period int;
    DECLARE @TransTypeID int;
    DECLARE @Description varchar(255);
    DECLARE @User varchar(50);
    DECLARE @Row int;
    DECLARE @DetailID int;
    DECLARE @ItemID int;
    DECLARE @FromWarehouseID int;
    DECLARE @FromBinID int;
    DECLARE @ToWarehouseID int;
    DECLARE @ToBinID int;
    DECLARE @FromStockTypeID int;
    DECLARE @ToStockTypeID int;
    DECLARE @Serial varchar(50);
    DECLARE @Qty float;
    DECLARE @DatePeriod int, @GLJournalID int, @Moved money, @AssetID int, @InvGLID int, @InvDeptID int, @ICGLID int, @BranchID int, @DivisionID int,
        @GroupID int, @BinICGLID int, @BinBranchID int, @BinDivisionID int, @BinGroupID int;
    SELECT @Number = TransferNumber, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
        @User = CreatorID
    FROM ICTransfers WHERE TransferID = @vi_TransferID;
    -- each bin row is a source bin; the line's warehouse and bin receive the quantity
    SET @Row = (SELECT MIN(TransferDetailBinID) FROM ICTransferDetailBins WHERE TransferID = @vi_TransferID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @FromWarehouseID = b.WarehouseID, @FromBinID = b.BinID, @ToWarehouseID = d.WarehouseID,
            @ToBinID = d.BinID, @FromStockTypeID = d.SourceStockTypeID, @ToStockTypeID = d.StockTypeID, @Serial = d.SerialNumber, @Qty = b.Quantity,
            @AssetID = d.AssetID, @InvGLID = d.InventoryGLID, @InvDeptID = d.InventoryDeptID, @ICGLID = d.IntercompanyGLID, @BranchID = d.BranchID,
            @DivisionID = d.DivisionID, @GroupID = d.BalanceSheetGroupID, @BinICGLID = b.IntercompanyGLID, @BinBranchID = b.BranchID,
            @BinDivisionID = b.DivisionID, @BinGroupID = b.BalanceSheetGroupID
        FROM ICTransferDetailBins b INNER JOIN ICTransferDetails d ON d.TransferID = b.TransferID AND d.DetailID = b.DetailID
        WHERE b.TransferDetailBinID = @Row;
        IF @ItemID IS NOT NULL
        BEGIN
            EXEC IC_Move @vi_ItemID = @ItemID, @vi_FromWarehouseID = @FromWarehouseID, @vi_FromBinID = @FromBinID, @vi_FromStockTypeID = @FromStockTypeID,
                @vi_ToWarehouseID = @ToWarehouseID, @vi_ToBinID = @ToBinID, @vi_ToStockTypeID = @ToStockTypeID, @vs_SerialNumber = @Serial,
                @vd_Quantity = @Qty, @vd_Date = @Date, @vi_Period = @Period, @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_TransferID,
                @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number, @vs_Description = @Description, @vs_UserID = @User,
                @rm_TotalCost = @Moved OUTPUT;
            -- stock that changes branch or division moves its cost in the ledger too, from the source bin's to the line's; across
            -- balance sheet groups through the intercompany accounts that the save put on bin and line
            IF ISNULL(@Moved, 0) <> 0 AND @AssetID IS NULL AND @InvGLID > 0 AND (@BinBranchID <> @BranchID OR @BinDivisionID <> @DivisionID)
            BEGIN
                IF @GLJournalID IS NULL
                    EXEC GL_PostJournal @vs_UserID = @User, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'I/C',
                        @vs_Source = 'T', @vs_Reference = @Number, @vs_Description = @Description, @ri_JournalID = @GLJournalID OUTPUT,
                        @vi_TransTypeID = @TransTypeID;
                INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
                SELECT @GLJournalID, @Row * 10 + n, @Description, GLID, DeptID, BranchID, DivisionID, GroupID, Amount, @User FROM (
                    SELECT 1 n, @InvGLID GLID, @InvDeptID DeptID, @BinBranchID BranchID, @BinDivisionID DivisionID, @BinGroupID GroupID, -@Moved Amount
                    UNION ALL SELECT 2, @InvGLID, @InvDeptID, @BranchID, @DivisionID, @GroupID, @Moved
                    UNION ALL SELECT 3, @BinICGLID, NULL, @BinBranchID, @BinDivisionID, @BinGroupID, @Moved
                    UNION ALL SELECT 4, @ICGLID, NULL, @BranchID, @DivisionID, @GroupID, -@Moved) l
                WHERE n < 3 OR (@BinGroupID <> @GroupID AND @BinICGLID IS NOT NULL AND @ICGLID IS NOT NULL);
            END
        END
        SET @Row = (SELECT MIN(TransferDetailBinID) FROM ICTransferDetailBins WHERE TransferID = @vi_TransferID AND TransferDetailBinID > @Row);
    END
    UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @GLJournalID
        AND d.GLID = GLAccounts.AccountID), 0)
    WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @GLJournalID);
    -- transfer orders and requests filled by this transfer
    UPDATE ICTransferOrderDetails SET Transfered = ISNULL(Transfered, 0) +
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.TOID = ICTransferOrderDetails.TOID
            AND d.TODetailID = ICTransferOrderDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.TOID = ICTransferOrderDetails.TOID
            AND d.TODetailID = ICTransferOrderDetails.DetailID);
    -- a request line is filled directly or through the transfer order line made from it
    UPDATE ICRequestDetails SET Transfered = ISNULL(Transfered, 0) +
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d LEFT JOIN ICTransferOrderDetails tod ON tod.TOID = d.TOID AND tod.DetailID = d.TODetailID
            WHERE d.TransferID = @vi_TransferID AND ISNULL(d.RequestID, tod.RequestID) = ICRequestDetails.RequestID
            AND ISNULL(d.RequestDetailID, tod.RequestDetailID) = ICRequestDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM ICTransferDetails d LEFT JOIN ICTransferOrderDetails tod ON tod.TOID = d.TOID AND tod.DetailID = d.TODetailID
            WHERE d.TransferID = @vi_TransferID AND ISNULL(d.RequestID, tod.RequestID) = ICRequestDetails.RequestID
            AND ISNULL(d.RequestDetailID, tod.RequestDetailID) = ICRequestDetails.DetailID);
END
GO
