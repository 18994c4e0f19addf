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
        IF @Stocked = 1 AND @ItemID IS NOT NULL AND @BinID IS NOT NULL AND @ShippedBinID > 0 AND @Qty <> 0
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
    -- the header, then the ship-tos, the lines and their bins
    DECLARE @FulfillID int;
    SET @FulfillID = @vi_FulfillID;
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
    SELECT st.DetailID AS DetailIndex, st.ShipToIdentifier, st.SOID, st.CustomerID, c.CustomerNumber, st.ShipToName, st.Attn, st.Address, st.City,
        st.State, st.Zip, st.Country, st.BranchID, b.BranchName, st.ShipMethodID, sm.ShipMethod, st.TaxCodeID, tc.TaxCode, ISNULL(st.Taxable, 0) AS Taxable,
        st.TaxExemptCodeID, ISNULL(st.Freight, 0) AS Freight, st.FreightTaxFlag, st.FreightTaxFlagID, ISNULL(st.IsDefault, 0) AS IsDefault
    FROM SOFulfillShipTos st
        LEFT JOIN ARCustomers c ON c.CustomerID = st.CustomerID
        LEFT JOIN GLBranches b ON b.BranchID = st.BranchID
        LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = st.ShipMethodID
        LEFT JOIN SHTaxCodes tc ON tc.TaxCodeID = st.TaxCodeID
    WHERE st.FulfillID = @FulfillID
    ORDER BY st.DetailID;
    SELECT d.FulfillID, d.DetailID, ISNULL(d.BackOrdered, 0) AS BackOrdered, ISNULL(d.Bill, 0) AS Bill, ISNULL(d.BSABillForServices, 0) AS BSABillForServices,
        ISNULL(d.Canceled, 0) AS Canceled, d.ContractID, d.ContractDetailID, d.ContractDetailLinkFlag, ISNULL(d.ConvFactor, 1) AS ConvFactor,
        ISNULL(d.Cost, 0) AS Cost, ISNULL(d.UnitCost, 0) AS UnitCost, i.InventoryCodeID, i.SalesCodeID, d.CostAppliedDeptID, d.CostAppliedGLID,
        d.CostDeptID, d.CostGLID, d.DeptID, d.Description, ISNULL(d.Discount, 0) AS Discount, d.EquipmentID, d.LocationNotes, d.ShipToContactID,
        ct.Attn AS ShipToAttention, d.GLID, d.UnearnedRevenueGLID, i.Item, d.ItemID, ISNULL(d.StockTypeID, 1) AS StockTypeID, ISNULL(d.Price, 0) AS Price,
        ISNULL(d.Quantity, 0) AS Quantity, ISNULL(d.BillQuantity, 0) AS BillQuantity, ISNULL(d.ShipQuantity, 0) AS ShipQuantity, d.SerialNumber,
        ISNULL(i.Serialized, 0) AS Serialized, d.SODetailID, d.SOID, o.SONumber, ISNULL(d.Stocked, 0) AS Stocked, d.TaxFlagID, ISNULL(d.TaxFlag, 0) AS TaxFlag,
        d.UM, d.UMID, ISNULL(d.PriceSourceID, 0) AS PriceSourceID, ISNULL(d.SystemComputedPrice, 0) AS SystemComputedPrice,
        ISNULL(d.OutCostRate, 0) AS OutCostRate, ISNULL(d.CalculatedOutCost, 0) AS CalculatedOutCost, ISNULL(d.OutCost, 0) AS OutCost,
        ISNULL(d.OutCostExtended, 0) AS OutCostExtended, ISNULL(d.UseBaseOutCost, 0) AS UseBaseOutCost, ISNULL(d.OverrideOutCost, 0) AS OverrideOutCost,
        ISNULL(d.IsReturn, 0) AS IsReturn, ISNULL(d.IsRMAReturn, 0) AS IsRMAReturn, d.ContractItemLimitID,
        ISNULL(d.SerialNumberWasAllocated, 0) AS SerialNumberWasAllocated, d.Remarks, d.Notes, d.ParentID, ISNULL(d.RollUpPrice, 0) AS RollUpPrice,
        ISNULL(d.Hidden, 0) AS Hidden, ISNULL(d.SortOrder, 0) AS SortOrder, ISNULL(d.Depth, 0) AS Depth, d.BranchID, d.DivisionID, d.BalanceSheetGroupID,
        d.LineNumber, d.ParentKitID, d.KitComponentQuantity, d.KitComponentWeighting, ISNULL(d.DisplayPrice, 0) AS DisplayPrice,
        ISNULL(d.TrackKitDiscount, 0) AS TrackKitDiscount, ISNULL(d.ShipToDetailID, 1) AS ShipToIndex,
        (SELECT COUNT(*) FROM SOFulFillDetails d2 WHERE d2.FulfillID = d.FulfillID AND d2.DetailID <= d.DetailID) AS DetailIndex
    FROM SOFulFillDetails d
        LEFT JOIN ICItems i ON i.ItemID = d.ItemID
        LEFT JOIN SOOrders o ON o.SOID = d.SOID
        LEFT JOIN CMContacts ct ON ct.ContactID = d.ShipToContactID
    WHERE d.FulfillID = @FulfillID
    ORDER BY d.DetailID;
    SELECT b.FulfillDetailBinID, b.WarehouseID, w.Warehouse, w.Description AS WarehouseDesc, b.BinID, bi.Bin, bi.Description AS BinDesc,
        ISNULL(b.StockTypeID, 1) AS StockTypeID, ISNULL(b.Quantity, 0) AS Quantity, ISNULL(b.ConvFactor, 1) AS ConvFactor,
        ISNULL(b.ShipQuantity, 0) AS ShipQuantity, b.SODetailBinID, sb.Quantity AS SODetailBinQty, sb.BackOrdered AS SODetailBinBackOrderedQty,
        sb.Canceled AS SODetailBinCanceledQty, ISNULL(b.Cost, 0) AS Cost, b.Notes, b.ReturnCodeID, ISNULL(b.OverriddenCost, 0) AS OverriddenCost,
        ISNULL(b.ReturnCost, 0) AS ReturnCost, ISNULL(b.OrigCost, 0) AS OrigCost, b.OrigVendorID, b.OrigReceiptDetailBinID,
        ISNULL(b.OrigReceiptCost, 0) AS OrigReceiptCost, b.OrigFulfillDetailBinID, b.AppliedFulfillDetailBinID, b.OrigReportMaterialBinID,
        b.AppliedReportMaterialBinID, ISNULL(b.OutCost, 0) AS OutCost, ISNULL(b.CalculatedOutCost, 0) AS CalculatedOutCost,
        ISNULL(b.OverrideOutCost, 0) AS OverrideOutCost, b.BranchID, b.DivisionID, b.BalanceSheetGroupID, b.DetailID,
        (SELECT COUNT(*) FROM SOFulFillDetails d2 WHERE d2.FulfillID = b.FulfillID AND d2.DetailID <= b.DetailID) AS DetailIndex,
        ISNULL(b.ShipQuantityReversed, 0) AS QuantityReversed
    FROM SOFulFillDetailBins b
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
        LEFT JOIN ICBins bi ON bi.BinID = b.BinID
        LEFT JOIN SOOrderDetailBins sb ON sb.SODetailBinID = b.SODetailBinID
    WHERE b.FulfillID = @FulfillID
    ORDER BY b.DetailID, b.FulfillDetailBinID;
END
GO
CREATE PROCEDURE SO_RetrieveInvoice @vi_InvoiceID int
AS
BEGIN
    -- the header, the user strings, the ship-tos, the lines and their bins, then the tax details, categories and sales reps
    DECLARE @FulfillID int;
    SET @FulfillID = (SELECT MIN(FulfillID) FROM SOFulfills WHERE InvoiceID = @vi_InvoiceID);
    SELECT f.FulfillID, f.FulfillNumber, i.InvoiceID, i.CustomerID, i.BillToID, i.Date, i.DatePeriod, i.Period, i.Description, i.BranchID,
        f.JobID, ISNULL(i.PONumber, f.PONumber) AS PONumber, i.SalesRepID, f.SOID, ISNULL(i.Void, 0) AS Void, i.NoteID, i.NoteFlag, f.OutCostNotes,
        f.WarehouseID, f.DeptID, f.SendShippingNotifications, f.SendShippingNotificationToOrderByContact, f.ShippingNotificationAdditionalEmails,
        i.ApplyToID, i.LocationID, i.DiscountGLID, i.DiscountDeptID, i.DiscountRate, i.Discount, i.DueDate, i.FreightGLID, i.FreightDeptID, i.GLID,
        i.ARBranchID, i.InvoiceNumber, i.Type, i.MailToAttn, i.MailToAddress, i.MailToCity, i.MailToCountry, i.MailToName, i.MailToState,
        i.MailToZip, i.Remarks, i.TermDiscountDate, i.TermDiscountRate, i.TermID, i.Total, i.Tax, i.Taxable, i.ChargeMethodID,
        i.ChargeAccountInfo, i.OrderedByContactID, i.ReceivablePayableID
    FROM ARInvoices i LEFT JOIN SOFulfills f ON f.InvoiceID = i.InvoiceID
    WHERE i.InvoiceID = @vi_InvoiceID;
    SELECT u.UserStr1, u.UserStr2 FROM ARInvoiceUserFields u WHERE u.InvoiceID = @vi_InvoiceID;
    SELECT st.DetailID AS DetailIndex, st.ShipToIdentifier, st.SOID, st.CustomerID, c.CustomerNumber, st.ShipToName, st.Attn, st.Address, st.City,
        st.State, st.Zip, st.Country, st.BranchID, b.BranchName, st.ShipMethodID, sm.ShipMethod, st.TaxCodeID, tc.TaxCode, ISNULL(st.Taxable, 0) AS Taxable,
        st.TaxExemptCodeID, ISNULL(st.Freight, 0) AS Freight, st.FreightTaxFlag, st.FreightTaxFlagID, ISNULL(st.IsDefault, 0) AS IsDefault
    FROM SOFulfillShipTos st
        LEFT JOIN ARCustomers c ON c.CustomerID = st.CustomerID
        LEFT JOIN GLBranches b ON b.BranchID = st.BranchID
        LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = st.ShipMethodID
        LEFT JOIN SHTaxCodes tc ON tc.TaxCodeID = st.TaxCodeID
    WHERE st.FulfillID = @FulfillID
    ORDER BY st.DetailID;
    SELECT d.FulfillID, d.DetailID, ISNULL(d.BackOrdered, 0) AS BackOrdered, ISNULL(d.Bill, 0) AS Bill, ISNULL(d.BSABillForServices, 0) AS BSABillForServices,
        ISNULL(d.Canceled, 0) AS Canceled, d.ContractID, d.ContractDetailID, d.ContractDetailLinkFlag, ISNULL(d.ConvFactor, 1) AS ConvFactor,
        ISNULL(d.Cost, 0) AS Cost, ISNULL(d.UnitCost, 0) AS UnitCost, i.InventoryCodeID, i.SalesCodeID, d.CostAppliedDeptID, d.CostAppliedGLID,
        d.CostDeptID, d.CostGLID, d.DeptID, d.Description, ISNULL(d.Discount, 0) AS Discount, d.EquipmentID, d.LocationNotes, d.ShipToContactID,
        ct.Attn AS ShipToAttention, d.GLID, d.UnearnedRevenueGLID, i.Item, d.ItemID, ISNULL(d.StockTypeID, 1) AS StockTypeID, ISNULL(d.Price, 0) AS Price,
        ISNULL(d.Quantity, 0) AS Quantity, ISNULL(d.BillQuantity, 0) AS BillQuantity, ISNULL(d.ShipQuantity, 0) AS ShipQuantity, d.SerialNumber,
        ISNULL(i.Serialized, 0) AS Serialized, d.SODetailID, d.SOID, o.SONumber, ISNULL(d.Stocked, 0) AS Stocked, d.TaxFlagID, ISNULL(d.TaxFlag, 0) AS TaxFlag,
        d.UM, d.UMID, ISNULL(d.PriceSourceID, 0) AS PriceSourceID, ISNULL(d.SystemComputedPrice, 0) AS SystemComputedPrice,
        ISNULL(d.OutCostRate, 0) AS OutCostRate, ISNULL(d.CalculatedOutCost, 0) AS CalculatedOutCost, ISNULL(d.OutCost, 0) AS OutCost,
        ISNULL(d.OutCostExtended, 0) AS OutCostExtended, ISNULL(d.UseBaseOutCost, 0) AS UseBaseOutCost, ISNULL(d.OverrideOutCost, 0) AS OverrideOutCost,
        ISNULL(d.IsReturn, 0) AS IsReturn, ISNULL(d.IsRMAReturn, 0) AS IsRMAReturn, d.ContractItemLimitID,
        ISNULL(d.SerialNumberWasAllocated, 0) AS SerialNumberWasAllocated, d.Remarks, d.Notes, d.ParentID, ISNULL(d.RollUpPrice, 0) AS RollUpPrice,
        ISNULL(d.Hidden, 0) AS Hidden, ISNULL(d.SortOrder, 0) AS SortOrder, ISNULL(d.Depth, 0) AS Depth, d.BranchID, d.DivisionID, d.BalanceSheetGroupID,
        d.LineNumber, d.ParentKitID, d.KitComponentQuantity, d.KitComponentWeighting, ISNULL(d.DisplayPrice, 0) AS DisplayPrice,
        ISNULL(d.TrackKitDiscount, 0) AS TrackKitDiscount, ISNULL(d.ShipToDetailID, 1) AS ShipToIndex,
        (SELECT COUNT(*) FROM SOFulFillDetails d2 WHERE d2.FulfillID = d.FulfillID AND d2.DetailID <= d.DetailID) AS DetailIndex
    FROM SOFulFillDetails d
        LEFT JOIN ICItems i ON i.ItemID = d.ItemID
        LEFT JOIN SOOrders o ON o.SOID = d.SOID
        LEFT JOIN CMContacts ct ON ct.ContactID = d.ShipToContactID
    WHERE d.FulfillID = @FulfillID
    ORDER BY d.DetailID;
    SELECT b.FulfillDetailBinID, b.WarehouseID, w.Warehouse, w.Description AS WarehouseDesc, b.BinID, bi.Bin, bi.Description AS BinDesc,
        ISNULL(b.StockTypeID, 1) AS StockTypeID, ISNULL(b.Quantity, 0) AS Quantity, ISNULL(b.ConvFactor, 1) AS ConvFactor,
        ISNULL(b.ShipQuantity, 0) AS ShipQuantity, b.SODetailBinID, sb.Quantity AS SODetailBinQty, sb.BackOrdered AS SODetailBinBackOrderedQty,
        sb.Canceled AS SODetailBinCanceledQty, ISNULL(b.Cost, 0) AS Cost, b.Notes, b.ReturnCodeID, ISNULL(b.OverriddenCost, 0) AS OverriddenCost,
        ISNULL(b.ReturnCost, 0) AS ReturnCost, ISNULL(b.OrigCost, 0) AS OrigCost, b.OrigVendorID, b.OrigReceiptDetailBinID,
        ISNULL(b.OrigReceiptCost, 0) AS OrigReceiptCost, b.OrigFulfillDetailBinID, b.AppliedFulfillDetailBinID, b.OrigReportMaterialBinID,
        b.AppliedReportMaterialBinID, ISNULL(b.OutCost, 0) AS OutCost, ISNULL(b.CalculatedOutCost, 0) AS CalculatedOutCost,
        ISNULL(b.OverrideOutCost, 0) AS OverrideOutCost, b.BranchID, b.DivisionID, b.BalanceSheetGroupID, b.DetailID,
        (SELECT COUNT(*) FROM SOFulFillDetails d2 WHERE d2.FulfillID = b.FulfillID AND d2.DetailID <= b.DetailID) AS DetailIndex,
        ISNULL(b.ShipQuantityReversed, 0) AS QuantityReversed
    FROM SOFulFillDetailBins b
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
        LEFT JOIN ICBins bi ON bi.BinID = b.BinID
        LEFT JOIN SOOrderDetailBins sb ON sb.SODetailBinID = b.SODetailBinID
    WHERE b.FulfillID = @FulfillID
    ORDER BY b.DetailID, b.FulfillDetailBinID;
    SELECT t.TaxAuthorityID, t.TaxCodeID, t.TaxExemptCodeID, t.TaxFlags, t.TaxFlagID, t.DetailType, ISNULL(t.Taxable, 0) AS Taxable,
        a.Description AS TaxAuthorityDescription, tf.TaxFlag AS TaxFlagCode, t.BranchID, t.DivisionID, t.BalanceSheetGroupID, t.GLID, t.Rate,
        t.InvoiceExceptionID, t.ItemUnitExceptionID, t.TaxFlagExceptionID, ISNULL(t.Amount, 0) AS Amount, ISNULL(t.Taxed, 0) AS Taxed,
        ISNULL(t.NonTaxed, 0) AS NonTaxed
    FROM ARInvoiceTaxDetails t
        LEFT JOIN ShTaxAuthorities a ON a.TaxAuthorityID = t.TaxAuthorityID
        LEFT JOIN ShTaxFlags tf ON tf.TaxFlagID = t.TaxFlagID
    WHERE t.InvoiceID = @vi_InvoiceID
    ORDER BY t.TaxAuthorityID, t.TaxCodeID, t.TaxFlagID, t.DetailType, t.BranchID, t.DetailID;
    SELECT c.Category, ic.CategoryID, c.Description FROM ARInvoiceCategories ic LEFT JOIN ARCategories c ON c.CategoryID = ic.CategoryID
    WHERE ic.InvoiceID = @vi_InvoiceID ORDER BY ic.DetailID;
    SELECT a.AgentNumber, a.PrefFullName, r.SalesRepID FROM ARInvoiceSalesReps r LEFT JOIN SHAgents a ON a.AgentID = r.SalesRepID
    WHERE r.InvoiceID = @vi_InvoiceID ORDER BY r.DetailID;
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
CREATE PROCEDURE SO_GetItemsToFulfill @vi_SOID int, @vi_DefaultWarehouseID int = NULL, @vi_PicketID int = NULL
AS
BEGIN
    -- the order's open quantities by bin (or by line where a line has no bins): group 1 is still to ship, group 2 is to come back,
    -- and each shipment with goods shipped but not yet fulfilled is a group 3 of its own
    DECLARE @SONumber varchar(50);
    DECLARE @Ship int;
    DECLARE @Return int;
    DECLARE @ReturnIndex int;
    SELECT @SONumber = SONumber FROM SOOrders WHERE SOID = @vi_SOID;
    SET @Ship = CASE WHEN EXISTS (SELECT 1 FROM SOOrderDetails d LEFT JOIN SOOrderDetailBins b ON b.SOID = d.SOID AND b.DetailID = d.DetailID
            WHERE d.SOID = @vi_SOID AND d.Quantity > 0 AND ISNULL(d.DetailStatusID, 1) = 1
                AND (ISNULL(@vi_PicketID, 0) <= 0 OR b.PicketID = @vi_PicketID)
                AND CASE WHEN b.SODetailBinID IS NULL THEN d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Shipped, 0)
                    ELSE b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Shipped, 0) END > 0) THEN 1 ELSE 0 END;
    SET @Return = CASE WHEN EXISTS (SELECT 1 FROM SOOrderDetails d LEFT JOIN SOOrderDetailBins b ON b.SOID = d.SOID AND b.DetailID = d.DetailID
            WHERE d.SOID = @vi_SOID AND d.Quantity < 0 AND ISNULL(d.DetailStatusID, 1) = 1
                AND CASE WHEN b.SODetailBinID IS NULL THEN d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Shipped, 0)
                    ELSE b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.Shipped, 0) END < 0) THEN 1 ELSE 0 END;
    SET @ReturnIndex = @Ship;
    -- what shipments shipped and no fulfillment has fulfilled yet, by the shipment's own bins (which fulfil nothing), where the goods
    -- are now: in the shipped bin that the shipment moved them to, if it had one; a fulfillment's bin names such a bin as its original
    DECLARE @Shipped TABLE (ShipmentID int, FulfillID int, DetailID int, FulfillDetailBinID int, SODetailBinID int, WarehouseID int, BinID int,
        StockTypeID int, Quantity float);
    INSERT INTO @Shipped (ShipmentID, FulfillID, DetailID, FulfillDetailBinID, SODetailBinID, WarehouseID, BinID, StockTypeID, Quantity)
    SELECT sd.ShipmentID, sd.FulfillID, sd.DetailID, sb.FulfillDetailBinID, sb.SODetailBinID, ISNULL(shb.WarehouseID, sb.WarehouseID),
        ISNULL(shb.BinID, sb.BinID), sb.StockTypeID, sb.ShipQuantity - ISNULL(sb.ShipQuantityFulFilled, 0) - ISNULL(sb.ShipQuantityReversed, 0)
    FROM SOFulFillDetails sd INNER JOIN SOFulFillDetailBins sb ON sb.FulfillID = sd.FulfillID AND sb.DetailID = sd.DetailID
        LEFT JOIN ICBins shb ON shb.BinID = sb.ShippedBinID
    WHERE sd.SOID = @vi_SOID AND sd.ShipmentID IS NOT NULL AND ISNULL(sb.Quantity, 0) = 0
        AND sb.ShipQuantity - ISNULL(sb.ShipQuantityFulFilled, 0) - ISNULL(sb.ShipQuantityReversed, 0) > 0;
    SELECT g.GroupTypeID, g.ShipmentID, @SONumber AS SONumber
    FROM (SELECT 1 AS GroupTypeID, NULL AS ShipmentID WHERE @Ship = 1 UNION ALL SELECT 2, NULL WHERE @Return = 1
        UNION ALL SELECT DISTINCT 3, ShipmentID FROM @Shipped) g
    ORDER BY g.GroupTypeID, g.ShipmentID;
    SELECT CASE WHEN d.Quantity < 0 THEN 2 WHEN k.Shipped = 1 THEN 3 ELSE 1 END AS GroupTypeID, CASE WHEN d.Quantity < 0 THEN @ReturnIndex
            WHEN k.Shipped = 1 THEN @Ship + @Return + (SELECT COUNT(DISTINCT x.ShipmentID) FROM @Shipped x WHERE x.ShipmentID < sh.ShipmentID)
            ELSE 0 END AS GroupIndex,
        '' AS GroupNumber,
        CAST(d.SOID AS varchar(20)) + '-' + CAST(d.DetailID AS varchar(20)) + ISNULL('-' + CAST(sh.ShipmentID AS varchar(20)), '') AS DetailGroupID,
        d.SOID, @SONumber AS SONumber, d.DetailID, ISNULL(d.IsReturn, 0) AS IsReturn, ISNULL(d.IsRMAReturn, 0) AS IsRMAReturn, d.ItemID, i.Item,
        ISNULL(i.Serialized, 0) AS Serialized, ISNULL(b.SerialNumber, '') AS SerialNumber, i.InventoryCodeID, i.SalesCodeID,
        d.Quantity AS SOQuantity, ISNULL(d.Canceled, 0) AS SOCanceled, ISNULL(d.Shipped, 0) AS SOShipped, ISNULL(d.Fulfilled, 0) AS SOFulfilled,
        ISNULL(d.BackOrdered, 0) AS SOBackOrdered, d.Quantity AS SOOrderQuantity, ISNULL(d.Canceled, 0) AS SOOrderCanceled,
        ISNULL(d.Shipped, 0) AS SOOrderShipped, ISNULL(d.Fulfilled, 0) AS SOOrderFulfilled, ISNULL(d.Billed, 0) AS SOOrderBilled,
        ISNULL(d.PreBilled, 0) AS SOOrderPreBilled,
        CASE WHEN k.Shipped = 1 THEN sh.Quantity WHEN b.SODetailBinID IS NULL THEN d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Shipped, 0)
            ELSE b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Shipped, 0) END AS Quantity,
        CASE WHEN k.Shipped = 1 THEN sh.Quantity WHEN b.SODetailBinID IS NULL THEN d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Shipped, 0)
            ELSE b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Shipped, 0) END AS BinQuantity,
        ISNULL(b.BackOrdered, ISNULL(d.BackOrdered, 0)) AS BackOrdered, d.UMID, d.UM, ISNULL(d.Price, 0) AS Price, ISNULL(d.Discount, 0) AS Discount,
        d.TaxFlagID, ISNULL(d.TaxFlag, 0) AS TaxFlag, d.EquipmentID, d.ContractID, d.ContractDetailID, d.ContractDetailLinkFlag, '' AS LocationNotes,
        d.ShipToContactID, ISNULL(d.BSABillForServices, 0) AS BSABillForServices, ISNULL(d.Bill, 0) AS Bill, ISNULL(d.ConvFactor, 1) AS ConvFactor,
        ISNULL(d.Stocked, 0) AS Stocked, ISNULL(d.PriceSourceID, 0) AS PriceSourceID, ISNULL(d.SystemComputedPrice, 0) AS SystemComputedPrice,
        ISNULL(d.OutCostRate, 0) AS OutCostRate, ISNULL(d.UseBaseOutCost, 0) AS UseBaseOutCost, d.GLID, d.UnearnedRevenueGLID, d.DeptID, d.CostGLID,
        d.CostDeptID, d.CostAppliedGLID, ISNULL(b.CalculatedOutCost, ISNULL(d.CalculatedOutCost, 0)) AS CalculatedOutCost,
        ISNULL(b.OutCost, ISNULL(d.OutCost, 0)) AS OutCost, ISNULL(b.OverrideOutCost, ISNULL(d.OverrideOutCost, 0)) AS OverrideOutCost,
        ISNULL(d.UnitCost, 0) AS UnitCost, ISNULL(d.Cost, 0) AS Cost, d.Description, ISNULL(iw.StandardQty, 0) AS StandardQty,
        ISNULL(b.StockTypeID, ISNULL(d.StockTypeID, 1)) AS StockTypeID, sh.DetailID AS SourceDetailID, sh.FulfillID AS SourceFulFillID, d.Remarks, d.Notes,
        d.ParentID, ISNULL(d.RollUpPrice, 0) AS RollUpPrice, ISNULL(d.Hidden, 0) AS Hidden, ISNULL(d.SortOrder, 0) AS SortOrder,
        ISNULL(d.Depth, 0) AS Depth, d.LineNumber, d.ParentKitID, ISNULL(d.DisplayPrice, 0) AS DisplayPrice, d.KitComponentQuantity,
        d.KitComponentWeighting, ISNULL(d.TrackKitDiscount, 0) AS TrackKitDiscount, d.ContractItemLimitID, ISNULL(d.BranchID, o.BranchID) AS SOBranchID,
        ISNULL(sh.WarehouseID, ISNULL(b.WarehouseID, CASE WHEN ISNULL(d.Stocked, 0) = 1 THEN @vi_DefaultWarehouseID ELSE NULL END)) AS WarehouseID,
        w.Warehouse, w.Description AS WarehouseDesc, w.WarehouseTypeID, w.BranchID AS WarehouseBranchID, ISNULL(sh.BinID, b.BinID) AS BinID, bi.Bin,
        bi.Description AS BinDesc, ISNULL(sh.StockTypeID, bi.StockTypeID) AS BinStockTypeID, b.SODetailBinID, ISNULL(b.Quantity, 0) AS SOBinQuantity,
        ISNULL(b.Canceled, 0) AS SOBinCanceled, ISNULL(b.Fulfilled, 0) AS SOBinFulfilled, ISNULL(b.Shipped, 0) AS SOBinShipped,
        ISNULL(b.BackOrdered, 0) AS SOBinBackOrdered, sh.FulfillDetailBinID AS FulFillDetailBinID, b.Notes AS BinNotes, b.ReturnCodeID,
        ISNULL(b.OverriddenCost, 0) AS OverriddenCost, ISNULL(b.ReturnCost, 0) AS ReturnCost,
        ISNULL(b.OrigCost, 0) AS OrigCost, b.OrigVendorID, b.OrigReceiptDetailBinID, ISNULL(b.OrigReceiptCost, 0) AS OrigReceiptCost,
        ISNULL(sh.FulfillDetailBinID, b.OrigFulfillDetailBinID) AS OrigFulfillDetailBinID, b.OrigReportMaterialBinID
    FROM SOOrderDetails d
        INNER JOIN SOOrders o ON o.SOID = d.SOID
        INNER JOIN ICItems i ON i.ItemID = d.ItemID
        LEFT JOIN SOOrderDetailBins b ON b.SOID = d.SOID AND b.DetailID = d.DetailID
        CROSS JOIN (SELECT 0 AS Shipped UNION ALL SELECT 1) k
        LEFT JOIN @Shipped sh ON k.Shipped = 1 AND sh.SODetailBinID = b.SODetailBinID
        LEFT JOIN ICWarehouses w
            ON w.WarehouseID = ISNULL(sh.WarehouseID, ISNULL(b.WarehouseID, CASE WHEN ISNULL(d.Stocked, 0) = 1 THEN @vi_DefaultWarehouseID ELSE NULL END))
        LEFT JOIN ICBins bi ON bi.BinID = ISNULL(sh.BinID, b.BinID)
        LEFT JOIN ICItemWarehouses iw ON iw.ItemID = d.ItemID AND iw.WarehouseID = b.WarehouseID
    WHERE d.SOID = @vi_SOID AND d.Quantity <> 0 AND ISNULL(d.DetailStatusID, 1) = 1
        AND (d.Quantity < 0 OR ISNULL(@vi_PicketID, 0) <= 0 OR b.PicketID = @vi_PicketID)
        AND CASE WHEN k.Shipped = 1 THEN ISNULL(sh.Quantity, 0)
            WHEN b.SODetailBinID IS NULL THEN d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Shipped, 0)
            WHEN d.Quantity < 0 THEN b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.Shipped, 0)
            ELSE b.Quantity - ISNULL(b.Canceled, 0) - ISNULL(b.BackOrdered, 0) - ISNULL(b.Shipped, 0) END <> 0
    ORDER BY d.SOID, d.DetailID, k.Shipped, sh.ShipmentID, b.SODetailBinID;
END
GO
