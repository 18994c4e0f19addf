CREATE PROCEDURE SO_PostShipment @vi_ShipmentID int, @vi_VoidingID int = NULL
AS
BEGIN
    DECLARE @FulfillID int;
    DECLARE @Number varchar(50);
    DECLARE @Date datetime;
    DECLARE @Period int;
    DECLARE @TransTypeID int;
    DECLARE @Description varchar(255);
    DECLARE @User varchar(50);
    DECLARE @SOID int;
    DECLARE @Row int;
    DECLARE @DetailID int;
    DECLARE @ItemID int;
    DECLARE @Serial varchar(50);
    DECLARE @Stocked bit;
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @StockTypeID int;
    DECLARE @ShippedBinID int;
    DECLARE @ShippedWarehouseID int;
    DECLARE @Qty float;
    SELECT @FulfillID = FulFillID, @Number = ShipmentNumber, @Date = Date, @Period = Period, @TransTypeID = TransactionTypeID,
        @User = CreatorID, @SOID = SOID
    FROM SOShipments WHERE ShipmentID = @vi_ShipmentID;
    IF @FulfillID IS NULL SELECT @FulfillID = FulfillID FROM SOFulfills WHERE ShipmentID = @vi_ShipmentID;
    IF @SOID IS NULL SELECT @SOID = SOID FROM SOFulfills WHERE FulfillID = @FulfillID;
    -- shipped goods move into the warehouse's shipped bin until they are fulfilled
    SET @Row = (SELECT MIN(FulfillDetailBinID) FROM SOFulFillDetailBins WHERE FulfillID = @FulfillID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @Serial = d.SerialNumber, @Stocked = ISNULL(d.Stocked, 1), @WarehouseID = b.WarehouseID,
            @BinID = b.BinID, @StockTypeID = b.StockTypeID, @ShippedBinID = b.ShippedBinID, @Qty = ISNULL(b.ShipQuantity, 0)
        FROM SOFulFillDetailBins b INNER JOIN SOFulFillDetails d ON d.FulfillID = b.FulfillID AND d.DetailID = b.DetailID
        WHERE b.FulfillDetailBinID = @Row;
        IF @Stocked = 1 AND @ItemID IS NOT NULL AND @BinID IS NOT NULL AND @ShippedBinID IS NOT NULL AND @Qty <> 0
        BEGIN
            SELECT @ShippedWarehouseID = WarehouseID FROM ICBins WHERE BinID = @ShippedBinID;
            EXEC IC_Move @vi_ItemID = @ItemID, @vi_FromWarehouseID = @WarehouseID, @vi_FromBinID = @BinID, @vi_FromStockTypeID = @StockTypeID,
                @vi_ToWarehouseID = @ShippedWarehouseID, @vi_ToBinID = @ShippedBinID, @vi_ToStockTypeID = @StockTypeID, @vs_SerialNumber = @Serial,
                @vd_Quantity = @Qty, @vd_Date = @Date, @vi_Period = @Period, @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_ShipmentID,
                @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number, @vs_Description = @Description, @vs_UserID = @User;
        END
        SET @Row = (SELECT MIN(FulfillDetailBinID) FROM SOFulFillDetailBins WHERE FulfillID = @FulfillID AND FulfillDetailBinID > @Row);
    END
    UPDATE SOOrderDetailBins SET Shipped = ISNULL(Shipped, 0) + ISNULL((SELECT SUM(b.ShipQuantity) FROM SOFulFillDetailBins b
            WHERE b.FulfillID = @FulfillID AND b.SODetailBinID = SOOrderDetailBins.SODetailBinID), 0)
    WHERE SODetailBinID IN (SELECT SODetailBinID FROM SOFulFillDetailBins WHERE FulfillID = @FulfillID AND SODetailBinID IS NOT NULL);
    UPDATE SOOrderDetails SET Shipped = ISNULL(Shipped, 0) + ISNULL((SELECT SUM(d.ShipQuantity) FROM SOFulFillDetails d
            WHERE d.FulfillID = @FulfillID AND d.SOID = SOOrderDetails.SOID AND d.SODetailID = SOOrderDetails.DetailID), 0)
    WHERE EXISTS (SELECT 1 FROM SOFulFillDetails d WHERE d.FulfillID = @FulfillID AND d.SOID = SOOrderDetails.SOID
            AND d.SODetailID = SOOrderDetails.DetailID);
    UPDATE SOFulFillDetailBins SET ShipQuantityReversed = ISNULL(ShipQuantityReversed, 0) + ISNULL((SELECT SUM(l.ShipQuantityReversed)
            FROM SOFulFillDetailSourceLinks l WHERE l.FulFillID = @FulfillID AND l.SourceFulFillDetailBinID = SOFulFillDetailBins.FulfillDetailBinID), 0)
    WHERE FulfillDetailBinID IN (SELECT SourceFulFillDetailBinID FROM SOFulFillDetailSourceLinks WHERE FulFillID = @FulfillID);
    IF ISNULL(@vi_VoidingID, 0) > 0
    BEGIN
        UPDATE SOShipments SET Void = 1, LastUpdate = GETDATE() WHERE ShipmentID = @vi_VoidingID;
    END
    IF @SOID IS NOT NULL
    BEGIN
        EXEC SO_PostOrder @vi_SOID = @SOID, @vi_GroupReservationID = NULL;
    END
END
GO
CREATE PROCEDURE SO_Shipment_Load @vi_ShipmentID int
AS
BEGIN
    SELECT s.ShipmentID, ISNULL(s.FulFillID, f.FulfillID) AS FulFillID, s.ShipmentNumber, f.CustomerID, f.BillToID, ISNULL(s.ShipToID, f.ShipToID) AS ShipToID,
        s.TransactionTypeID, s.Date, s.DatePeriod, s.DeliveryDate, s.EstDeliveryDate, s.Period, f.Description, s.ShipToName, s.ShipToAttn,
        s.ShipToAddress, s.ShipToCity, s.ShipToState, s.ShipToZip, s.ShipToCountry, f.PONumber, ISNULL(s.SOID, f.SOID) AS SOID, f.SalesRepID,
        s.ShipMethodID, f.PicketID, f.JobID, s.TrackingNumbers, s.ShipmentNotes, f.BranchID, s.FreightCost, s.Freight, s.Weight, s.Void,
        s.Reversal, s.Total
    FROM SOShipments s LEFT JOIN SOFulfills f ON f.FulfillID = s.FulFillID OR (s.FulFillID IS NULL AND f.ShipmentID = s.ShipmentID)
    WHERE s.ShipmentID = @vi_ShipmentID;
END
GO
CREATE PROCEDURE SO_RetrieveFulfill @vi_FulfillID int
AS
BEGIN
    SELECT f.FulfillID, f.FulfillNumber, f.InvoiceID, ISNULL(i.CustomerID, f.CustomerID) AS CustomerID, ISNULL(i.BillToID, f.BillToID) AS BillToID,
        ISNULL(i.Date, f.Date) AS Date, ISNULL(i.DatePeriod, f.DatePeriod) AS DatePeriod, ISNULL(i.Period, f.Period) AS Period,
        ISNULL(i.Description, f.Description) AS Description, ISNULL(i.BranchID, f.BranchID) AS BranchID, f.JobID, f.PONumber,
        ISNULL(i.SalesRepID, f.SalesRepID) AS SalesRepID, f.SOID, ISNULL(f.Void, 0) AS Void, f.NoteID, f.NoteFlag, f.OutCostNotes, f.WarehouseID,
        f.DeptID, f.SendShippingNotifications, f.SendShippingNotificationToOrderByContact, f.ShippingNotificationAdditionalEmails,
        i.ApplyToID, ISNULL(i.LocationID, f.ShipToID) AS LocationID, i.DiscountGLID, i.DiscountDeptID, i.DiscountRate, i.Discount, i.DueDate,
        i.FreightGLID, i.FreightDeptID, i.GLID, i.ARBranchID, i.InvoiceNumber, i.Type, i.MailToAttn, i.MailToAddress, i.MailToCity,
        i.MailToCountry, i.MailToName, i.MailToState, i.MailToZip, i.Remarks, i.TermDiscountDate, i.TermDiscountRate, i.TermID, i.Total, i.Tax,
        i.Taxable, i.ChargeMethodID, i.ChargeAccountInfo, i.OrderedByContactID, i.ReceivablePayableID
    FROM SOFulfills f LEFT JOIN ARInvoices i ON i.InvoiceID = f.InvoiceID
    WHERE f.FulfillID = @vi_FulfillID;
END
GO
CREATE PROCEDURE SO_RetrieveInvoice @vi_InvoiceID int
AS
BEGIN
    SELECT f.FulfillID, f.FulfillNumber, i.InvoiceID, i.CustomerID, i.BillToID, i.Date, i.DatePeriod, i.Period, i.Description, i.BranchID,
        f.JobID, ISNULL(i.PONumber, f.PONumber) AS PONumber, i.SalesRepID, f.SOID, ISNULL(i.Void, 0) AS Void, i.NoteID, i.NoteFlag, f.OutCostNotes,
        f.WarehouseID, f.DeptID, f.SendShippingNotifications, f.SendShippingNotificationToOrderByContact, f.ShippingNotificationAdditionalEmails,
        i.ApplyToID, i.LocationID, i.DiscountGLID, i.DiscountDeptID, i.DiscountRate, i.Discount, i.DueDate, i.FreightGLID, i.FreightDeptID, i.GLID,
        i.ARBranchID, i.InvoiceNumber, i.Type, i.MailToAttn, i.MailToAddress, i.MailToCity, i.MailToCountry, i.MailToName, i.MailToState,
        i.MailToZip, i.Remarks, i.TermDiscountDate, i.TermDiscountRate, i.TermID, i.Total, i.Tax, i.Taxable, i.ChargeMethodID,
        i.ChargeAccountInfo, i.OrderedByContactID, i.ReceivablePayableID
    FROM ARInvoices i LEFT JOIN SOFulfills f ON f.InvoiceID = i.InvoiceID
    WHERE i.InvoiceID = @vi_InvoiceID;
END
GO
CREATE PROCEDURE SO_OrderGetDetailBins @vi_SOID int, @vi_DetailID int
AS
BEGIN
    SELECT b.SODetailBinID, b.ItemID, b.WarehouseID, ISNULL(w.Warehouse, '') AS Warehouse, ISNULL(w.Description, '') AS WarehouseDesc, b.BinID,
        bi.Bin, bi.Description AS BinDesc, b.StockTypeID, b.StockingCodeID, ISNULL(sc.StockingCode, '') AS StockingCode,
        ISNULL(b.SerialNumber, '') AS SerialNumber, b.Quantity, ISNULL(b.BackOrdered, 0) AS BackOrdered, ISNULL(b.Canceled, 0) AS Canceled,
        ISNULL(b.Shipped, 0) AS Shipped, ISNULL(b.Fulfilled, 0) AS FulFilled,
        CASE WHEN b.PicketID IS NULL THEN 0 ELSE b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.Shipped, 0) - ISNULL(b.BackOrdered, 0) END AS Picketed,
        ISNULL((SELECT SUM(r.Quantity) FROM POReservations r WHERE r.SODetailBinID = b.SODetailBinID), 0) AS Ordered,
        ISNULL((SELECT SUM(r.Quantity) FROM POReservations r INNER JOIN POOrderDetails pd ON pd.POID = r.POID AND pd.DetailID = r.PODetailID
            WHERE r.SODetailBinID = b.SODetailBinID AND pd.Received >= pd.Quantity), 0) AS Received,
        CASE WHEN EXISTS (SELECT 1 FROM POReservations r WHERE r.SODetailBinID = b.SODetailBinID) THEN 1 ELSE 0 END AS LinkedPurchaseOrderExists,
        ISNULL((SELECT SUM(r.Quantity) FROM ICTransferOrderReservations r WHERE r.SODetailBinID = b.SODetailBinID), 0) AS TransferOrdered,
        0 AS Transfered,
        CASE WHEN EXISTS (SELECT 1 FROM ICTransferOrderReservations r WHERE r.SODetailBinID = b.SODetailBinID) THEN 1 ELSE 0 END AS LinkedTransferOrderExists,
        b.Notes, b.ReturnCodeID, ISNULL(b.OverriddenCost, 0) AS OverriddenCost, b.ReturnCost, b.OrigCost, b.OrigVendorID, b.OrigReceiptDetailBinID,
        b.OrigReceiptCost, b.OrigFulfillDetailBinID, b.OrigReportMaterialBinID, w.DefaultAssembledBinID, b.OutCost, b.CalculatedOutCost,
        ISNULL(b.OverrideOutCost, 0) AS OverrideOutCost
    FROM SOOrderDetailBins b
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
        LEFT JOIN ICBins bi ON bi.BinID = b.BinID
        LEFT JOIN ICStockingCodes sc ON sc.StockingCodeID = b.StockingCodeID
    WHERE b.SOID = @vi_SOID AND b.DetailID = @vi_DetailID
    ORDER BY b.SODetailBinID;
END
GO
CREATE PROCEDURE SO_GetShipFromPicket @vi_SOID int, @vs_Batch varchar(15)
AS
BEGIN
    SELECT d.DetailID, d.SOID, d.ItemID, ISNULL(d.Stocked, 1) AS Stocked, ISNULL(i.Serialized, 0) AS Serialized, d.Quantity AS SOQuantity,
        ISNULL(d.Canceled, 0) AS SOCanceled, ISNULL(d.Shipped, 0) AS SOShipped, ISNULL(d.BackOrdered, 0) AS SOBackOrdered, b.SODetailBinID,
        b.Quantity AS SODetailBinQuantity, ISNULL(b.Canceled, 0) AS SODetailBinCanceled, ISNULL(b.Shipped, 0) AS SODetailBinShipped,
        ISNULL(b.BackOrdered, 0) AS SODetailBinBackOrdered,
        ISNULL((SELECT SUM(inv.Quantity) FROM ICInventory inv WHERE inv.ItemID = d.ItemID AND inv.BinID = b.BinID), 0) AS BinQuantity,
        d.UMID, d.UM, d.ConvFactor, d.Price, d.Discount, ISNULL(d.BackOrdered, 0) AS BackOrdered, d.ContractID, d.EquipmentID,
        '' AS LocationNotes, d.ShipToContactID, d.Bill, i.Item, i.Description AS ItemDesc, d.Description, ISNULL(iw.StandardQty, 0) AS StandardQty,
        d.StockTypeID, ISNULL(d.IsReturn, 0) AS IsReturn, ISNULL(d.IsRMAReturn, 0) AS IsRMAReturn, p.PicketID, b.WarehouseID, w.Warehouse,
        w.Description AS WAREDESC, b.BinID, bi.Bin, bi.Description AS BinDesc, w.BranchID AS WarehouseBranchID
    FROM SOPickets p
        INNER JOIN SOOrderDetailBins b ON b.PicketID = p.PicketID
        INNER JOIN SOOrderDetails d ON d.SOID = b.SOID AND d.DetailID = b.DetailID
        INNER JOIN ICItems i ON i.ItemID = d.ItemID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
        LEFT JOIN ICBins bi ON bi.BinID = b.BinID
        LEFT JOIN ICItemWarehouses iw ON iw.ItemID = d.ItemID AND iw.WarehouseID = b.WarehouseID
    WHERE p.SOID = @vi_SOID AND p.Batch = @vs_Batch AND p.Status = 'O'
    ORDER BY d.DetailID, b.SODetailBinID;
END
GO
CREATE PROCEDURE SO_GetLinkedPurchaseOrders @li_SODetailBinID int
AS
BEGIN
    SELECT o.POID, d.DetailID, o.PONumber, ISNULL(v.VendorName, '') AS VendorName, o.Date, o.ReqDate, r.Quantity, ISNULL(d.Canceled, 0) AS Canceled,
        ISNULL(d.Received, 0) AS Received, a.PrefFullName, ISNULL(o.Locked, 0) AS Locked
    FROM POReservations r
        INNER JOIN POOrders o ON o.POID = r.POID
        INNER JOIN POOrderDetails d ON d.POID = r.POID AND d.DetailID = r.PODetailID
        LEFT JOIN APVendors v ON v.VendorID = o.VendorID
        LEFT JOIN SHAgents a ON a.AgentID = o.PurchaserID
    WHERE r.SODetailBinID = @li_SODetailBinID;
END
GO
CREATE PROCEDURE SO_GetLinkedTransferOrders @li_SODetailBinID int
AS
BEGIN
    SELECT t.TOID, d.DetailID, t.TONumber, ISNULL(w.Warehouse, '') AS SourceWarehouse, t.Date, t.ReqDate, r.Quantity, ISNULL(d.Canceled, 0) AS Canceled,
        ISNULL(d.Transfered, 0) AS Transfered
    FROM ICTransferOrderReservations r
        INNER JOIN ICTransferOrders t ON t.TOID = r.TOID
        INNER JOIN ICTransferOrderDetails d ON d.TOID = r.TOID AND d.DetailID = r.TODetailID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = t.SourceWarehouseID
    WHERE r.SODetailBinID = @li_SODetailBinID;
END
GO
CREATE PROCEDURE SO_PostFulfillPOTransactionLinks @vi_FulfillID int
AS
BEGIN
    -- purchase order reservations of fulfilled order bins have done their work
    UPDATE POReservations SET Quantity = Quantity - ISNULL((SELECT SUM(b.Quantity) FROM SOFulFillDetailBins b
            WHERE b.FulfillID = @vi_FulfillID AND b.SODetailBinID = POReservations.SODetailBinID), 0)
    WHERE SODetailBinID IN (SELECT SODetailBinID FROM SOFulFillDetailBins WHERE FulfillID = @vi_FulfillID AND SODetailBinID IS NOT NULL);
    DELETE FROM POReservations WHERE Quantity <= 0;
END
GO
