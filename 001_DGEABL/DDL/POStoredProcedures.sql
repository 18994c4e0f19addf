CREATE PROCEDURE PO_PostQOrder @vi_POQID int
AS
BEGIN
    -- its lines are open (1) until they are canceled (4)
    UPDATE POQOrderDetails SET DetailStatusID = CASE WHEN Quantity > 0 AND ISNULL(Canceled, 0) >= Quantity THEN 4 ELSE 1 END
    WHERE POQID = @vi_POQID;
    -- a queued order keeps its own state from its lines: 1 open, 2 canceled
    UPDATE POQOrders SET StatusID = CASE
            WHEN StatusID = 2 THEN 2
            WHEN EXISTS (SELECT 1 FROM POQOrderDetails d WHERE d.POQID = @vi_POQID)
                AND NOT EXISTS (SELECT 1 FROM POQOrderDetails d WHERE d.POQID = @vi_POQID AND d.Quantity - ISNULL(d.Canceled, 0) > 0) THEN 2
            ELSE 1 END
    WHERE POQID = @vi_POQID;
END
GO
CREATE PROCEDURE PO_PostShipment @vi_ShipmentID int, @vi_VoidingID int = 0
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
    DECLARE @StockTypeID int;
    DECLARE @Stocked bit;
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @ShippedBinID int;
    DECLARE @ShippedWarehouseID int;
    DECLARE @Qty float;
    DECLARE @Neg float;
    DECLARE @Total money;
    DECLARE @POID int;
    SELECT @Number = ShipmentNumber, @Date = Date, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
        @User = CreatorID
    FROM POShipments WHERE ShipmentID = @vi_ShipmentID;
    -- the shipped quantity leaves its bin, into the shipped bin when there is one
    SET @Row = (SELECT MIN(POShipmentDetailBinID) FROM POShipmentDetailBins WHERE ShipmentID = @vi_ShipmentID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @Serial = d.SerialNumber, @StockTypeID = d.StockTypeID, @Stocked = ISNULL(d.Stocked, 1),
            @WarehouseID = b.WarehouseID, @BinID = b.BinID, @ShippedBinID = b.ShippedBinID, @Qty = b.Quantity
        FROM POShipmentDetailBins b INNER JOIN POShipmentDetails d ON d.ShipmentID = b.ShipmentID AND d.DetailID = b.DetailID
        WHERE b.POShipmentDetailBinID = @Row;
        IF @Stocked = 1 AND @ItemID IS NOT NULL AND @BinID IS NOT NULL
        BEGIN
            IF @ShippedBinID IS NOT NULL
            BEGIN
                SELECT @ShippedWarehouseID = WarehouseID FROM ICBins WHERE BinID = @ShippedBinID;
                EXEC IC_Move @vi_ItemID = @ItemID, @vi_FromWarehouseID = @WarehouseID, @vi_FromBinID = @BinID, @vi_FromStockTypeID = @StockTypeID,
                    @vi_ToWarehouseID = @ShippedWarehouseID, @vi_ToBinID = @ShippedBinID, @vi_ToStockTypeID = @StockTypeID, @vs_SerialNumber = @Serial,
                    @vd_Quantity = @Qty, @vd_Date = @Date, @vi_Period = @Period, @vi_TransactionTypeID = @TransTypeID,
                    @vi_TransactionID = @vi_ShipmentID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number, @vs_Description = @Description,
                    @vs_UserID = @User;
            END
            ELSE
            BEGIN
                SET @Neg = -@Qty;
                EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                    @vs_SerialNumber = @Serial, @vd_Quantity = @Neg, @vm_Cost = NULL, @vd_Date = @Date, @vi_Period = @Period,
                    @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_ShipmentID, @vi_DetailID = @DetailID,
                    @vs_TransactionNumber = @Number, @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
            END
        END
        SET @Row = (SELECT MIN(POShipmentDetailBinID) FROM POShipmentDetailBins WHERE ShipmentID = @vi_ShipmentID AND POShipmentDetailBinID > @Row);
    END
    UPDATE POOrderDetailBins SET Shipped = ISNULL(Shipped, 0) +
        (SELECT SUM(b.Quantity) FROM POShipmentDetailBins b WHERE b.ShipmentID = @vi_ShipmentID AND b.PODetailBinID = POOrderDetailBins.PODetailBinID),
        TransferredAndShipped = ISNULL(TransferredAndShipped, 0) +
        (SELECT SUM(b.Quantity) FROM POShipmentDetailBins b WHERE b.ShipmentID = @vi_ShipmentID AND b.PODetailBinID = POOrderDetailBins.PODetailBinID)
    WHERE PODetailBinID IN (SELECT PODetailBinID FROM POShipmentDetailBins WHERE ShipmentID = @vi_ShipmentID AND PODetailBinID IS NOT NULL);
    UPDATE POOrderDetails SET Shipped = ISNULL(Shipped, 0) +
        (SELECT SUM(d.Quantity) FROM POShipmentDetails d WHERE d.ShipmentID = @vi_ShipmentID AND d.POOrderDetailID = POOrderDetails.POOrderDetailID),
        TransferredAndShipped = ISNULL(TransferredAndShipped, 0) +
        (SELECT SUM(d.Quantity) FROM POShipmentDetails d WHERE d.ShipmentID = @vi_ShipmentID AND d.POOrderDetailID = POOrderDetails.POOrderDetailID)
    WHERE POOrderDetailID IN (SELECT POOrderDetailID FROM POShipmentDetails WHERE ShipmentID = @vi_ShipmentID AND POOrderDetailID IS NOT NULL);
    UPDATE POShipmentDetails SET QuantityReversed = ISNULL(QuantityReversed, 0) -
        (SELECT SUM(l.QuantityReversed) FROM POShipmentDetailSourceLinks l WHERE l.ShipmentID = @vi_ShipmentID
            AND l.SourcePOShipmentDetailID = POShipmentDetails.POShipmentDetailID)
    WHERE POShipmentDetailID IN (SELECT SourcePOShipmentDetailID FROM POShipmentDetailSourceLinks WHERE ShipmentID = @vi_ShipmentID);
    IF ISNULL(@vi_VoidingID, 0) > 0
    BEGIN
        UPDATE POShipments SET Void = 1, LastUpdate = GETDATE() WHERE ShipmentID = @vi_VoidingID;
    END
    SET @POID = (SELECT MIN(POID) FROM POShipmentDetails WHERE ShipmentID = @vi_ShipmentID);
    WHILE @POID IS NOT NULL
    BEGIN
        EXEC PO_PostOrder @vi_POID = @POID;
        SET @POID = (SELECT MIN(POID) FROM POShipmentDetails WHERE ShipmentID = @vi_ShipmentID AND POID > @POID);
    END
END
GO
CREATE PROCEDURE PO_GetAvailablePurchaseOrdersLinks @vi_ItemID int, @vi_ShipToCustomerID int = NULL, @vs_BranchIDs varchar(255) = '',
    @vi_IncludePOBaseType bit = 1, @vi_IncludeRTVBaseType bit = 0, @vb_Return bit = 0
AS
BEGIN
    DECLARE @Branches varchar(300);
    SET @Branches = ',' + REPLACE(REPLACE(REPLACE(ISNULL(@vs_BranchIDs, ''), '(', ''), ')', ''), ' ', '') + ',';
    SELECT o.POID, d.DetailID, o.PONumber, ISNULL(v.VendorName, '') AS VendorName, ISNULL(v.VendorNumber, '') AS VendorNumber,
        ISNULL(o.ShipToName, '') AS ShipTo, o.Date, o.ReqDate, d.Quantity,
        d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Received, 0)
            - ISNULL((SELECT SUM(r.Quantity) FROM POReservations r WHERE r.POID = d.POID AND r.PODetailID = d.DetailID), 0) AS QuantityAvailable,
        ISNULL(p.PrefFullName, '') AS Purchaser, d.Price, ISNULL(o.Locked, 0) AS Locked
    FROM POOrders o
        INNER JOIN POOrderDetails d ON d.POID = o.POID
        LEFT JOIN APVendors v ON v.VendorID = o.VendorID
        LEFT JOIN SHAgents p ON p.AgentID = o.PurchaserID
    WHERE d.ItemID = @vi_ItemID AND o.StatusID = 1
        AND ((@vi_IncludePOBaseType = 1 AND ISNULL(o.BaseTypeID, 1) = 1) OR (@vi_IncludeRTVBaseType = 1 AND o.BaseTypeID = 2))
        AND ISNULL(d.IsReturn, 0) = @vb_Return
        AND (@Branches = ',,' OR @Branches LIKE '%,' + CONVERT(varchar(10), o.BranchID) + ',%')
        AND d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Received, 0) > 0
    ORDER BY o.Date, o.PONumber;
END
GO
