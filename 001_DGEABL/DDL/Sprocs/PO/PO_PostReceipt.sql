CREATE PROCEDURE PO_PostReceipt @vi_ReceiptID int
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
    DECLARE @Serial varchar(50);
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @StockTypeID int;
    DECLARE @Qty float;
    DECLARE @Amount money;
    DECLARE @Cost money;
    DECLARE @Stocked bit;
    DECLARE @Total money;
    DECLARE @POID int;
    SELECT @Number = ReceiptNumber, @Date = Date, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
        @User = CreatorID
    FROM POReceipts WHERE ReceiptID = @vi_ReceiptID;
    -- every cost row is one quantity received into a bin at its cost
    SET @Row = (SELECT MIN(ReceiptDetailCostID) FROM POReceiptDetailCosts WHERE ReceiptID = @vi_ReceiptID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = c.DetailID, @ItemID = c.ItemID, @Serial = c.SerialNumber, @WarehouseID = c.WarehouseID, @BinID = c.BinID,
            @StockTypeID = c.StockTypeID, @Qty = c.Quantity, @Amount = c.Amount, @Stocked = ISNULL(d.Stocked, 1)
        FROM POReceiptDetailCosts c LEFT JOIN POReceiptDetails d ON d.ReceiptID = c.ReceiptID AND d.DetailID = c.DetailID
        WHERE c.ReceiptDetailCostID = @Row;
        IF @Stocked = 1 AND @ItemID IS NOT NULL AND ISNULL(@Qty, 0) <> 0
        BEGIN
            SET @Cost = @Amount / @Qty;
            EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @Cost, @vd_Date = @Date, @vi_Period = @Period,
                @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_ReceiptID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
                @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        END
        SET @Row = (SELECT MIN(ReceiptDetailCostID) FROM POReceiptDetailCosts WHERE ReceiptID = @vi_ReceiptID AND ReceiptDetailCostID > @Row);
    END
    -- the order lines and their bins take the received quantities
    UPDATE POOrderDetails SET Received = ISNULL(Received, 0) +
        (SELECT SUM(r.Quantity) FROM POReceiptDetails r WHERE r.ReceiptID = @vi_ReceiptID AND r.POID = POOrderDetails.POID
            AND r.PODetailID = POOrderDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM POReceiptDetails r WHERE r.ReceiptID = @vi_ReceiptID AND r.POID = POOrderDetails.POID
            AND r.PODetailID = POOrderDetails.DetailID);
    UPDATE POOrderDetailBins SET Received = ISNULL(Received, 0) +
        (SELECT SUM(r.Quantity) FROM POReceiptDetailBins r WHERE r.ReceiptID = @vi_ReceiptID AND r.PODetailBinID = POOrderDetailBins.PODetailBinID)
    WHERE PODetailBinID IN (SELECT PODetailBinID FROM POReceiptDetailBins WHERE ReceiptID = @vi_ReceiptID AND PODetailBinID IS NOT NULL);
    UPDATE POShipmentDetails SET QuantityReceived = ISNULL(QuantityReceived, 0) +
        (SELECT SUM(l.QuantityReceived) FROM POReceiptDetailShipmentLinks l WHERE l.ReceiptID = @vi_ReceiptID
            AND l.POShipmentDetailID = POShipmentDetails.POShipmentDetailID)
    WHERE POShipmentDetailID IN (SELECT POShipmentDetailID FROM POReceiptDetailShipmentLinks WHERE ReceiptID = @vi_ReceiptID);
    UPDATE POShipmentDetailBins SET QuantityReceived = ISNULL(QuantityReceived, 0) +
        (SELECT SUM(l.QuantityReceived) FROM POReceiptDetailShipmentLinks l WHERE l.ReceiptID = @vi_ReceiptID
            AND l.POShipmentDetailBinID = POShipmentDetailBins.POShipmentDetailBinID)
    WHERE POShipmentDetailBinID IN (SELECT POShipmentDetailBinID FROM POReceiptDetailShipmentLinks WHERE ReceiptID = @vi_ReceiptID);
    SET @POID = (SELECT MIN(POID) FROM POReceiptDetails WHERE ReceiptID = @vi_ReceiptID);
    WHILE @POID IS NOT NULL
    BEGIN
        EXEC PO_PostOrder @vi_POID = @POID;
        SET @POID = (SELECT MIN(POID) FROM POReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND POID > @POID);
    END
END
GO
