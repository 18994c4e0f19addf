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
    DECLARE @DatePeriod int;
    DECLARE @JournalID int;
    SELECT @Number = ReceiptNumber, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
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
    -- the journal: each cost row of a stocked line (and each non-stocked line) debits its purchase account (the stock, or the
    -- expense) and credits the receipt's account (the order's), each side with its own branch, division and balance sheet group,
    -- and their intercompany accounts where the groups differ; returns and reversals carry negative amounts, so post the opposite
    IF EXISTS (SELECT 1 FROM POReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND ISNULL(GLID, 0) <> 0 AND ISNULL(PurchaseGLID, 0) <> 0 AND Amount <> 0)
    BEGIN
        EXEC GL_PostJournal @vs_UserID = @User, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'P/O',
            @vs_Source = 'RC', @vs_Reference = @Number, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
            @vi_TransTypeID = @TransTypeID;
        INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID,
            IntercompanyBalanceSheetGroupID, Amount, CreatorID)
        SELECT @JournalID, Line, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, OtherGroupID, Amount, @User FROM (
            SELECT c.ReceiptDetailCostID * 10 + 1 Line, d.Description, d.PurchaseGLID GLID, d.PurchaseDeptID DeptID, c.PurchaseBranchID BranchID,
                c.PurchaseDivisionID DivisionID, c.PurchaseBalanceSheetGroupID BalanceSheetGroupID, NULL OtherGroupID, c.Amount Amount
            FROM POReceiptDetailCosts c INNER JOIN POReceiptDetails d ON d.ReceiptID = c.ReceiptID AND d.DetailID = c.DetailID
            WHERE c.ReceiptID = @vi_ReceiptID AND d.Stocked = 1 AND ISNULL(d.GLID, 0) <> 0 AND ISNULL(d.PurchaseGLID, 0) <> 0
            UNION ALL
            SELECT c.ReceiptDetailCostID * 10 + 2, d.Description, d.GLID, d.DeptID, c.BranchID, c.DivisionID, c.BalanceSheetGroupID, NULL, -c.Amount
            FROM POReceiptDetailCosts c INNER JOIN POReceiptDetails d ON d.ReceiptID = c.ReceiptID AND d.DetailID = c.DetailID
            WHERE c.ReceiptID = @vi_ReceiptID AND d.Stocked = 1 AND ISNULL(d.GLID, 0) <> 0 AND ISNULL(d.PurchaseGLID, 0) <> 0
            UNION ALL
            SELECT c.ReceiptDetailCostID * 10 + 3, d.Description, c.IntercompanyGLID, NULL, c.BranchID, c.DivisionID, c.BalanceSheetGroupID,
                c.PurchaseBalanceSheetGroupID, c.Amount
            FROM POReceiptDetailCosts c INNER JOIN POReceiptDetails d ON d.ReceiptID = c.ReceiptID AND d.DetailID = c.DetailID
            WHERE c.ReceiptID = @vi_ReceiptID AND d.Stocked = 1 AND ISNULL(d.GLID, 0) <> 0 AND ISNULL(d.PurchaseGLID, 0) <> 0
                AND c.IntercompanyGLID IS NOT NULL AND c.PurchaseIntercompanyGLID IS NOT NULL
            UNION ALL
            SELECT c.ReceiptDetailCostID * 10 + 4, d.Description, c.PurchaseIntercompanyGLID, NULL, c.PurchaseBranchID, c.PurchaseDivisionID,
                c.PurchaseBalanceSheetGroupID, c.BalanceSheetGroupID, -c.Amount
            FROM POReceiptDetailCosts c INNER JOIN POReceiptDetails d ON d.ReceiptID = c.ReceiptID AND d.DetailID = c.DetailID
            WHERE c.ReceiptID = @vi_ReceiptID AND d.Stocked = 1 AND ISNULL(d.GLID, 0) <> 0 AND ISNULL(d.PurchaseGLID, 0) <> 0
                AND c.IntercompanyGLID IS NOT NULL AND c.PurchaseIntercompanyGLID IS NOT NULL
            UNION ALL
            SELECT DetailID * 10 + 5, Description, PurchaseGLID, PurchaseDeptID, PurchaseBranchID, PurchaseDivisionID, PurchaseBalanceSheetGroupID,
                NULL, Amount
            FROM POReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND Stocked = 0 AND ISNULL(GLID, 0) <> 0 AND ISNULL(PurchaseGLID, 0) <> 0
            UNION ALL
            SELECT DetailID * 10 + 6, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, NULL, -Amount
            FROM POReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND Stocked = 0 AND ISNULL(GLID, 0) <> 0 AND ISNULL(PurchaseGLID, 0) <> 0
        ) l WHERE Amount <> 0;
        UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID
            AND d.GLID = GLAccounts.AccountID), 0)
        WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);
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
