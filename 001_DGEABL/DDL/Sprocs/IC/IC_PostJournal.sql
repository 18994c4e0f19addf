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
    SELECT @Type = Type, @Number = JournalNumber, @Date = Date, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
        @User = CreatorID
    FROM ICJournal WHERE JournalID = @vi_JournalID;
    SET @Row = (SELECT MIN(JournalDetailBinID) FROM ICJournalDetailBins WHERE JournalID = @vi_JournalID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @WarehouseID = b.WarehouseID, @BinID = b.BinID, @StockTypeID = d.StockTypeID,
            @Serial = d.SerialNumber, @Qty = b.Quantity, @Cost = d.Cost
        FROM ICJournalDetailBins b INNER JOIN ICJournalDetails d ON d.JournalID = b.JournalID AND d.DetailID = b.DetailID
        WHERE b.JournalDetailBinID = @Row;
        IF @Type = 'CA'
        BEGIN
            EXEC IC_AdjustCost @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @Cost, @vd_Date = @Date, @vi_Period = @Period,
                @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_JournalID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
                @vs_Description = @Description, @vs_UserID = @User;
        END
        ELSE
        BEGIN
            IF @Qty < 0 AND ISNULL(@Cost, 0) = 0 SET @Cost = NULL;
            EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @Cost, @vd_Date = @Date, @vi_Period = @Period,
                @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_JournalID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
                @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        END
        SET @Row = (SELECT MIN(JournalDetailBinID) FROM ICJournalDetailBins WHERE JournalID = @vi_JournalID AND JournalDetailBinID > @Row);
    END
END
GO
