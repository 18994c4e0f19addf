CREATE PROCEDURE SO_PostOrder @vi_SOID int, @vi_GroupReservationID int = NULL
AS
BEGIN
    DECLARE @SONumber varchar(50);
    DECLARE @SubTotal money;
    SELECT @SONumber = SONumber FROM SOOrders WHERE SOID = @vi_SOID;
    IF @SONumber IS NULL RETURN;
    -- the order's line states: 1 active, 2 closed (shipped and fulfilled), 3 canceled
    UPDATE SOOrderDetails SET DetailStatusID = CASE
            WHEN Quantity <> 0 AND ABS(ISNULL(Canceled, 0)) >= ABS(Quantity) THEN 3
            WHEN Quantity <> 0 AND ABS(ISNULL(Shipped, 0)) >= ABS(Quantity - ISNULL(Canceled, 0))
                AND ABS(ISNULL(Fulfilled, 0)) >= ABS(Quantity - ISNULL(Canceled, 0)) THEN 2
            ELSE 1 END
    WHERE SOID = @vi_SOID;
    -- a billed line's amount is its open quantity at its price less its discount
    UPDATE SOOrderDetails SET Amount = CASE WHEN Bill = 1 THEN ROUND((Quantity - ISNULL(Canceled, 0)) * Price * (1 - ISNULL(Discount, 0)), 2) ELSE 0 END
    WHERE SOID = @vi_SOID;
    -- the order's amounts: its lines less the order discount, plus freight and tax
    SET @SubTotal = ISNULL((SELECT SUM(Amount) FROM SOOrderDetails WHERE SOID = @vi_SOID), 0);
    UPDATE SOOrders SET Discount = ROUND(@SubTotal * ISNULL(DiscountRate, 0), 2),
        Tax = ISNULL((SELECT SUM(Amount) FROM SOOrderTaxDetails WHERE SOID = @vi_SOID), 0)
    WHERE SOID = @vi_SOID;
    UPDATE SOOrders SET Total = @SubTotal - Discount + ISNULL(Freight, 0) + Tax WHERE SOID = @vi_SOID;
    -- the reservations made while the order was edited now belong to it
    IF ISNULL(@vi_GroupReservationID, 0) > 0
    BEGIN
        UPDATE ICSerialNumbers SET LinkedTransactionNumber = @SONumber WHERE GroupReservationID = @vi_GroupReservationID;
        UPDATE POReservations SET SOID = @vi_SOID, LinkedTransactionNumber = @SONumber WHERE GroupReservationID = @vi_GroupReservationID;
        UPDATE ICTransferOrderReservations SET SOID = @vi_SOID, LinkedTransactionNumber = @SONumber WHERE GroupReservationID = @vi_GroupReservationID;
    END
    -- quantities allocated to open sales orders, by warehouse and by bin
    INSERT INTO ICItemWarehouses (ItemID, WarehouseID, OnHandQty, StandardQty, DefectiveQty, UnavailableQty, Allocated, TransferAllocated,
        PendingAllocated, Ordered, BackOrdered, OnHandCost, CreateDate, LastUpdate)
    SELECT DISTINCT b.ItemID, b.WarehouseID, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, GETDATE(), GETDATE()
    FROM SOOrderDetailBins b
    WHERE b.SOID = @vi_SOID AND b.ItemID IS NOT NULL AND b.WarehouseID IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM ICItemWarehouses w WHERE w.ItemID = b.ItemID AND w.WarehouseID = b.WarehouseID);
    INSERT INTO ICItemBins (ItemID, BinID, Allocated, PendingAllocated)
    SELECT DISTINCT b.ItemID, b.BinID, 0, 0
    FROM SOOrderDetailBins b
    WHERE b.SOID = @vi_SOID AND b.ItemID IS NOT NULL AND b.BinID IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM ICItemBins i WHERE i.ItemID = b.ItemID AND i.BinID = b.BinID);
    UPDATE ICItemWarehouses SET
        Allocated = ISNULL((SELECT SUM(b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Fulfilled, 0))
            FROM SOOrderDetailBins b INNER JOIN SOOrderDetails d ON d.SOID = b.SOID AND d.DetailID = b.DetailID
            WHERE b.ItemID = ICItemWarehouses.ItemID AND b.WarehouseID = ICItemWarehouses.WarehouseID AND d.DetailStatusID = 1
                AND ISNULL(d.Stocked, 1) = 1 AND b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Fulfilled, 0) > 0), 0),
        BackOrdered = ISNULL((SELECT SUM(b.BackOrdered)
            FROM SOOrderDetailBins b INNER JOIN SOOrderDetails d ON d.SOID = b.SOID AND d.DetailID = b.DetailID
            WHERE b.ItemID = ICItemWarehouses.ItemID AND b.WarehouseID = ICItemWarehouses.WarehouseID AND d.DetailStatusID = 1
                AND b.BackOrdered > 0), 0)
    WHERE EXISTS (SELECT 1 FROM SOOrderDetailBins b WHERE b.SOID = @vi_SOID AND b.ItemID = ICItemWarehouses.ItemID
            AND b.WarehouseID = ICItemWarehouses.WarehouseID);
    UPDATE ICItemBins SET Allocated = ISNULL((SELECT SUM(b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Fulfilled, 0))
            FROM SOOrderDetailBins b INNER JOIN SOOrderDetails d ON d.SOID = b.SOID AND d.DetailID = b.DetailID
            WHERE b.ItemID = ICItemBins.ItemID AND b.BinID = ICItemBins.BinID AND d.DetailStatusID = 1 AND ISNULL(d.Stocked, 1) = 1
                AND b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Fulfilled, 0) > 0), 0)
    WHERE EXISTS (SELECT 1 FROM SOOrderDetailBins b WHERE b.SOID = @vi_SOID AND b.ItemID = ICItemBins.ItemID AND b.BinID = ICItemBins.BinID);
END
GO
