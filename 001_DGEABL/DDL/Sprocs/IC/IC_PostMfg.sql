CREATE PROCEDURE IC_PostMfg @vi_mfgID int
AS
BEGIN
    DECLARE @Number varchar(50);
    DECLARE @Date datetime;
    DECLARE @Period int;
    DECLARE @TransTypeID int;
    DECLARE @Description varchar(255);
    DECLARE @User varchar(50);
    DECLARE @ItemID int;
    DECLARE @Serial varchar(50);
    DECLARE @HeadQty float;
    DECLARE @StockTypeID int;
    DECLARE @Labor money;
    DECLARE @Overhead money;
    DECLARE @Row int;
    DECLARE @DetailID int;
    DECLARE @MatItemID int;
    DECLARE @MatSerial varchar(50);
    DECLARE @MatStockTypeID int;
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @Qty float;
    DECLARE @Total money;
    DECLARE @Material money;
    DECLARE @UnitCost money;
    DECLARE @Neg float;
    SELECT @Number = MfgNumber, @Date = Date, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description, @User = CreatorID,
        @ItemID = ItemID, @Serial = SerialNumber, @HeadQty = Quantity, @StockTypeID = StockTypeID, @Labor = ISNULL(Labor, 0),
        @Overhead = ISNULL(Overhead, 0)
    FROM ICMfgs WHERE MfgID = @vi_mfgID;
    SET @Material = 0;
    -- the materials leave their bins
    SET @Row = (SELECT MIN(MfgMaterialBinID) FROM ICMfgMaterialBins WHERE MfgID = @vi_mfgID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @MatItemID = m.ItemID, @MatSerial = m.SerialNumber, @MatStockTypeID = m.StockTypeID,
            @WarehouseID = b.WarehouseID, @BinID = b.BinID, @Qty = b.Quantity
        FROM ICMfgMaterialBins b INNER JOIN ICMfgMaterials m ON m.MfgID = b.MfgID AND m.DetailID = b.DetailID
        WHERE b.MfgMaterialBinID = @Row;
        SET @Neg = -@Qty;
        EXEC IC_UpdateInventory @vi_ItemID = @MatItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @MatStockTypeID,
            @vs_SerialNumber = @MatSerial, @vd_Quantity = @Neg, @vm_Cost = NULL, @vd_Date = @Date, @vi_Period = @Period,
            @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_mfgID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
            @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        SET @Material = @Material - @Total;
        UPDATE ICMfgMaterials SET Cost = ISNULL(Cost, 0) - @Total WHERE MfgID = @vi_mfgID AND DetailID = @DetailID;
        SET @Row = (SELECT MIN(MfgMaterialBinID) FROM ICMfgMaterialBins WHERE MfgID = @vi_mfgID AND MfgMaterialBinID > @Row);
    END
    UPDATE ICMfgs SET Material = @Material WHERE MfgID = @vi_mfgID;
    -- what is built here finishes that much of its work order
    UPDATE ICWorkOrders SET Finished = ISNULL(Finished, 0) + @HeadQty
    WHERE WorkOrderID = (SELECT WorkOrderID FROM ICMfgs WHERE MfgID = @vi_mfgID);
    -- the built item enters its bins at the cost of materials, labor and overhead
    SET @UnitCost = CASE WHEN ISNULL(@HeadQty, 0) <> 0 THEN (@Material + @Labor + @Overhead) / @HeadQty ELSE 0 END;
    SET @Row = (SELECT MIN(MfgBinID) FROM ICMfgBins WHERE MfgID = @vi_mfgID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @WarehouseID = WarehouseID, @BinID = BinID, @Qty = Quantity FROM ICMfgBins WHERE MfgBinID = @Row;
        EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
            @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @UnitCost, @vd_Date = @Date, @vi_Period = @Period,
            @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_mfgID, @vi_DetailID = 0, @vs_TransactionNumber = @Number,
            @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        SET @Row = (SELECT MIN(MfgBinID) FROM ICMfgBins WHERE MfgID = @vi_mfgID AND MfgBinID > @Row);
    END
END
GO
