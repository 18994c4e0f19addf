CREATE PROCEDURE IC_AdjustCost @vi_ItemID int, @vi_WarehouseID int, @vi_BinID int = NULL, @vi_StockTypeID int = NULL, @vs_SerialNumber varchar(50) = NULL,
    @vd_Quantity float, @vm_Cost money, @vd_Date datetime = NULL, @vi_Period int = NULL, @vi_TransactionTypeID int = NULL,
    @vi_TransactionID int = NULL, @vi_DetailID int = NULL, @vs_TransactionNumber varchar(50) = NULL, @vs_Description varchar(255) = NULL,
    @vs_UserID varchar(50) = NULL
AS
BEGIN
    DECLARE @CostPoolID int;
    DECLARE @Amount money;
    IF @vs_SerialNumber = '' SET @vs_SerialNumber = NULL;
    IF @vi_StockTypeID IS NULL SELECT @vi_StockTypeID = StockTypeID FROM ICBins WHERE BinID = @vi_BinID;
    SET @vi_StockTypeID = ISNULL(@vi_StockTypeID, 1);
    SELECT @CostPoolID = CASE WHEN @vi_StockTypeID = 2 THEN ISNULL(DefectiveCostPoolID, CostPoolID) ELSE CostPoolID END
    FROM ICWarehouses WHERE WarehouseID = @vi_WarehouseID;
    SET @CostPoolID = ISNULL(@CostPoolID, 1);
    SET @Amount = ROUND(@vd_Quantity * @vm_Cost, 2);
    UPDATE ICItemWarehouses SET OnHandCost = ISNULL(OnHandCost, 0) + @Amount, UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE ItemID = @vi_ItemID AND WarehouseID = @vi_WarehouseID;
    UPDATE ICCostPoolItems SET TotalCost = ISNULL(TotalCost, 0) + @Amount,
        AvgCost = CASE WHEN ISNULL(Quantity, 0) > 0 THEN (ISNULL(TotalCost, 0) + @Amount) / Quantity ELSE AvgCost END
    WHERE CostPoolID = @CostPoolID AND ItemID = @vi_ItemID;
    IF @vs_SerialNumber IS NOT NULL
    BEGIN
        UPDATE ICSerialNumbers SET Cost = ISNULL(Cost, 0) + @vm_Cost WHERE ItemID = @vi_ItemID AND SerialNumber = @vs_SerialNumber;
        UPDATE ICInventory SET Cost = ISNULL(Cost, 0) + @vm_Cost WHERE ItemID = @vi_ItemID AND SerialNumber = @vs_SerialNumber;
    END
    ELSE
    BEGIN
        UPDATE ICInventory SET Cost = ISNULL(Cost, 0) + @vm_Cost
        WHERE ItemID = @vi_ItemID AND WarehouseID = @vi_WarehouseID AND (@vi_BinID IS NULL OR BinID = @vi_BinID) AND SerialNumber IS NULL;
    END
    INSERT INTO ICLedger (ItemID, WarehouseID, BinID, StockTypeID, SerialNumber, CostPoolID, Date, Period, TransactionTypeID, TransactionID, DetailID,
        TransactionNumber, Description, Quantity, Cost, TotalCost, CreatorID, CreateDate)
    VALUES (@vi_ItemID, @vi_WarehouseID, @vi_BinID, @vi_StockTypeID, @vs_SerialNumber, @CostPoolID, ISNULL(@vd_Date, GETDATE()), @vi_Period,
        @vi_TransactionTypeID, @vi_TransactionID, @vi_DetailID, @vs_TransactionNumber, @vs_Description, 0, @vm_Cost, @Amount, @vs_UserID, GETDATE());
END
GO
