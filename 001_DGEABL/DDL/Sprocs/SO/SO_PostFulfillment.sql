CREATE PROCEDURE SO_PostFulfillment @vi_FulfillID int, @vs_FulfillNumber varchar(15), @vs_FulfillType varchar(4), @vd_Date datetime,
    @vi_DatePeriod int, @vi_Period int, @vs_Description varchar(255), @vs_UserID varchar(50), @vi_FulfillTranactionTypeID int, @vi_SOID int = NULL,
    @vi_InvoiceID int = NULL, @vb_Void bit = 0, @vb_VoidedTransactionTypeID int = NULL, @vm_Freight money = 0, @vs_InvoiceNumber varchar(32) = '',
    @vi_InvoiceTransactionTypeID int = NULL, @vs_InvoiceDescription varchar(255) = '', @vs_InvoiceType varchar(32) = '', @vi_CustomerID int = NULL,
    @vi_BillToID int = NULL, @vi_ShipToID int = NULL, @vi_SalesrepID int = NULL, @vi_BranchID int = NULL, @vs_SONumber varchar(32) = ''
AS
BEGIN
    DECLARE @Row int;
    DECLARE @DetailID int;
    DECLARE @ItemID int;
    DECLARE @Serial varchar(50);
    DECLARE @Stocked bit;
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @StockTypeID int;
    DECLARE @Qty float;
    DECLARE @Neg float;
    DECLARE @Cost money;
    DECLARE @Total money;
    DECLARE @GLJournalID int, @CostGLID int, @CostDeptID int, @AppliedGLID int, @AppliedDeptID int, @ICGLID int, @BranchID int, @DivisionID int,
        @GroupID int, @BinICGLID int, @BinBranchID int, @BinDivisionID int, @BinGroupID int;
    -- the fulfilled quantities leave their bins (returns come back in at their return cost)
    SET @Row = (SELECT MIN(FulfillDetailBinID) FROM SOFulFillDetailBins WHERE FulfillID = @vi_FulfillID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @Serial = d.SerialNumber, @Stocked = ISNULL(d.Stocked, 1), @WarehouseID = b.WarehouseID,
            @BinID = b.BinID, @StockTypeID = b.StockTypeID, @Qty = ISNULL(b.Quantity, 0),
            @Cost = CASE WHEN b.OverriddenCost = 1 THEN b.ReturnCost ELSE NULLIF(b.OrigCost, 0) END, @CostGLID = d.CostGLID, @CostDeptID = d.CostDeptID,
            @AppliedGLID = d.CostAppliedGLID, @AppliedDeptID = d.CostAppliedDeptID, @ICGLID = d.IntercompanyGLID, @BranchID = d.BranchID,
            @DivisionID = d.DivisionID, @GroupID = d.BalanceSheetGroupID, @BinICGLID = b.IntercompanyGLID, @BinBranchID = b.BranchID,
            @BinDivisionID = b.DivisionID, @BinGroupID = b.BalanceSheetGroupID
        FROM SOFulFillDetailBins b INNER JOIN SOFulFillDetails d ON d.FulfillID = b.FulfillID AND d.DetailID = b.DetailID
        WHERE b.FulfillDetailBinID = @Row;
        IF @Stocked = 1 AND @ItemID IS NOT NULL AND @BinID IS NOT NULL AND @Qty <> 0
        BEGIN
            SET @Neg = -@Qty;
            IF @Neg < 0 SET @Cost = NULL;
            EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Neg, @vm_Cost = @Cost, @vd_Date = @vd_Date, @vi_Period = @vi_Period,
                @vi_TransactionTypeID = @vi_FulfillTranactionTypeID, @vi_TransactionID = @vi_FulfillID, @vi_DetailID = @DetailID,
                @vs_TransactionNumber = @vs_FulfillNumber, @vs_Description = @vs_Description, @vs_UserID = @vs_UserID, @rm_TotalCost = @Total OUTPUT;
            UPDATE SOFulFillDetailBins SET Cost = -@Total / @Qty WHERE FulfillDetailBinID = @Row;
            -- the cost that leaves the bin is the line's cost of goods: its cost account at the line's branch against the cost
            -- applied account (the stock's) at the bin's, across balance sheet groups through the intercompany accounts of bin and line
            IF @Total <> 0 AND @CostGLID > 0 AND @AppliedGLID > 0
            BEGIN
                IF @GLJournalID IS NULL
                    EXEC GL_PostJournal @vs_UserID = @vs_UserID, @vd_Date = @vd_Date, @vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period,
                        @vs_Module = 'S/O', @vs_Source = @vs_FulfillType, @vs_Reference = @vs_FulfillNumber, @vs_Description = @vs_Description,
                        @ri_JournalID = @GLJournalID OUTPUT, @vi_TransTypeID = @vi_FulfillTranactionTypeID;
                INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
                SELECT @GLJournalID, @Row * 10 + n, @vs_Description, GLID, DeptID, BranchID, DivisionID, GroupID, Amount, @vs_UserID FROM (
                    SELECT 1 n, @AppliedGLID GLID, @AppliedDeptID DeptID, @BinBranchID BranchID, @BinDivisionID DivisionID, @BinGroupID GroupID, @Total Amount
                    UNION ALL SELECT 2, @CostGLID, @CostDeptID, @BranchID, @DivisionID, @GroupID, -@Total
                    UNION ALL SELECT 3, @BinICGLID, NULL, @BinBranchID, @BinDivisionID, @BinGroupID, -@Total
                    UNION ALL SELECT 4, @ICGLID, NULL, @BranchID, @DivisionID, @GroupID, @Total) l
                WHERE n < 3 OR (@BinGroupID <> @GroupID AND @BinICGLID IS NOT NULL AND @ICGLID IS NOT NULL);
            END
        END
        SET @Row = (SELECT MIN(FulfillDetailBinID) FROM SOFulFillDetailBins WHERE FulfillID = @vi_FulfillID AND FulfillDetailBinID > @Row);
    END
    UPDATE SOFulFillDetails SET Cost = (SELECT SUM(b.Cost * b.Quantity) FROM SOFulFillDetailBins b WHERE b.FulfillID = SOFulFillDetails.FulfillID
            AND b.DetailID = SOFulFillDetails.DetailID)
    WHERE FulfillID = @vi_FulfillID AND EXISTS (SELECT 1 FROM SOFulFillDetailBins b WHERE b.FulfillID = SOFulFillDetails.FulfillID
            AND b.DetailID = SOFulFillDetails.DetailID AND b.Cost IS NOT NULL);
    UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @GLJournalID
        AND d.GLID = GLAccounts.AccountID), 0)
    WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @GLJournalID);
    -- the order lines take the fulfilled, shipped and billed quantities; a bin of goods that a shipment shipped names the shipment's
    -- bin (which fulfils nothing) as its original: the shipment's bin and line take it as fulfilled, and it does not ship again
    UPDATE SOFulFillDetailBins SET ShipQuantityFulFilled = ISNULL(ShipQuantityFulFilled, 0) + (SELECT SUM(b.Quantity) FROM SOFulFillDetailBins b
            WHERE b.FulfillID = @vi_FulfillID AND b.OrigFulfillDetailBinID = SOFulFillDetailBins.FulfillDetailBinID)
    WHERE ISNULL(Quantity, 0) = 0 AND FulfillDetailBinID IN (SELECT OrigFulfillDetailBinID FROM SOFulFillDetailBins WHERE FulfillID = @vi_FulfillID);
    UPDATE SOFulFillDetails SET ShipQuantityFulFilled = ISNULL(ShipQuantityFulFilled, 0) + (SELECT SUM(b.Quantity) FROM SOFulFillDetailBins b
            INNER JOIN SOFulFillDetailBins s ON s.FulfillDetailBinID = b.OrigFulfillDetailBinID AND ISNULL(s.Quantity, 0) = 0
            WHERE b.FulfillID = @vi_FulfillID AND s.FulfillID = SOFulFillDetails.FulfillID AND s.DetailID = SOFulFillDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM SOFulFillDetailBins b INNER JOIN SOFulFillDetailBins s ON s.FulfillDetailBinID = b.OrigFulfillDetailBinID
            AND ISNULL(s.Quantity, 0) = 0
            WHERE b.FulfillID = @vi_FulfillID AND s.FulfillID = SOFulFillDetails.FulfillID AND s.DetailID = SOFulFillDetails.DetailID);
    UPDATE SOOrderDetailBins SET
        Fulfilled = ISNULL(Fulfilled, 0) + ISNULL((SELECT SUM(b.Quantity) FROM SOFulFillDetailBins b WHERE b.FulfillID = @vi_FulfillID
            AND b.SODetailBinID = SOOrderDetailBins.SODetailBinID), 0),
        Shipped = ISNULL(Shipped, 0) + ISNULL((SELECT SUM(b.ShipQuantity) FROM SOFulFillDetailBins b WHERE b.FulfillID = @vi_FulfillID
            AND b.SODetailBinID = SOOrderDetailBins.SODetailBinID AND b.ShippedBinID IS NULL AND NOT EXISTS (SELECT 1 FROM SOFulFillDetailBins s
                WHERE s.FulfillDetailBinID = b.OrigFulfillDetailBinID AND ISNULL(s.Quantity, 0) = 0)), 0)
    WHERE SODetailBinID IN (SELECT SODetailBinID FROM SOFulFillDetailBins WHERE FulfillID = @vi_FulfillID AND SODetailBinID IS NOT NULL);
    UPDATE SOOrderDetails SET
        Shipped = ISNULL(Shipped, 0) + ISNULL((SELECT SUM(d.Quantity) FROM SOFulFillDetails d WHERE d.FulfillID = @vi_FulfillID
            AND d.SOID = SOOrderDetails.SOID AND d.SODetailID = SOOrderDetails.DetailID
            AND (d.ShipmentID IS NULL OR d.ShipmentID IN (SELECT ShipmentID FROM SOShipments WHERE FulFillID = @vi_FulfillID))
            AND NOT EXISTS (SELECT 1 FROM SOFulFillDetailBins b INNER JOIN SOFulFillDetailBins s ON s.FulfillDetailBinID = b.OrigFulfillDetailBinID
                WHERE b.FulfillID = d.FulfillID AND b.DetailID = d.DetailID AND ISNULL(s.Quantity, 0) = 0)), 0),
        Fulfilled = ISNULL(Fulfilled, 0) + ISNULL((SELECT SUM(d.Quantity) FROM SOFulFillDetails d WHERE d.FulfillID = @vi_FulfillID
            AND d.SOID = SOOrderDetails.SOID AND d.SODetailID = SOOrderDetails.DetailID), 0),
        Billed = ISNULL(Billed, 0) + ISNULL((SELECT SUM(d.BillQuantity) FROM SOFulFillDetails d WHERE d.FulfillID = @vi_FulfillID
            AND d.SOID = SOOrderDetails.SOID AND d.SODetailID = SOOrderDetails.DetailID), 0)
    WHERE EXISTS (SELECT 1 FROM SOFulFillDetails d WHERE d.FulfillID = @vi_FulfillID AND d.SOID = SOOrderDetails.SOID
            AND d.SODetailID = SOOrderDetails.DetailID);
    UPDATE SOFulfills SET InvoiceID = @vi_InvoiceID, LastUpdate = GETDATE() WHERE FulfillID = @vi_FulfillID AND @vi_InvoiceID IS NOT NULL;
    -- the invoice saved with the fulfillment is posted with it
    IF ISNULL(@vi_InvoiceID, 0) > 0
    BEGIN
        EXEC AR_PostInvoice @vi_InvoiceID = @vi_InvoiceID;
    END
    IF ISNULL(@vi_SOID, 0) > 0
    BEGIN
        EXEC SO_PostOrder @vi_SOID = @vi_SOID, @vi_GroupReservationID = NULL;
    END
END
GO
