CREATE PROCEDURE PO_PostOrder @vi_POID int
AS
BEGIN
    -- line states: 1 open, 2 partly received, 3 received, 4 canceled
    UPDATE POOrderDetails SET DetailStatusID = CASE
            WHEN ISNULL(Canceled, 0) >= Quantity AND Quantity > 0 THEN 4
            WHEN ISNULL(Received, 0) >= Quantity - ISNULL(Canceled, 0) AND Quantity <> 0 THEN 3
            WHEN ISNULL(Received, 0) > 0 THEN 2
            ELSE 1 END,
        BackOrdered = CASE WHEN Quantity - ISNULL(Canceled, 0) - ISNULL(Received, 0) > 0 THEN Quantity - ISNULL(Canceled, 0) - ISNULL(Received, 0) ELSE 0 END
    WHERE POID = @vi_POID;
    -- order states: 1 open, 2 canceled, 3 closed
    UPDATE POOrders SET StatusID = CASE
            WHEN StatusID = 2 THEN 2
            WHEN EXISTS (SELECT 1 FROM POOrderDetails d WHERE d.POID = @vi_POID)
                AND NOT EXISTS (SELECT 1 FROM POOrderDetails d WHERE d.POID = @vi_POID AND d.DetailStatusID IN (1, 2)) THEN 3
            ELSE 1 END
    WHERE POID = @vi_POID;
    -- quantity on order for every item and warehouse of this order
    INSERT INTO ICItemWarehouses (ItemID, WarehouseID, OnHandQty, StandardQty, DefectiveQty, UnavailableQty, Allocated, TransferAllocated,
        PendingAllocated, Ordered, BackOrdered, OnHandCost, CreateDate, LastUpdate)
    SELECT DISTINCT b.ItemID, b.WarehouseID, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, GETDATE(), GETDATE()
    FROM POOrderDetailBins b
    WHERE b.POID = @vi_POID AND b.ItemID IS NOT NULL AND b.WarehouseID IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM ICItemWarehouses w WHERE w.ItemID = b.ItemID AND w.WarehouseID = b.WarehouseID);
    UPDATE ICItemWarehouses SET Ordered = ISNULL((SELECT SUM(b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.Received, 0))
            FROM POOrderDetailBins b INNER JOIN POOrders o ON o.POID = b.POID
            WHERE o.StatusID = 1 AND b.ItemID = ICItemWarehouses.ItemID AND b.WarehouseID = ICItemWarehouses.WarehouseID
                AND ISNULL(b.IsReturn, 0) = 0 AND b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.Received, 0) > 0), 0)
    WHERE EXISTS (SELECT 1 FROM POOrderDetailBins b WHERE b.POID = @vi_POID AND b.ItemID = ICItemWarehouses.ItemID
            AND b.WarehouseID = ICItemWarehouses.WarehouseID);
END
GO
