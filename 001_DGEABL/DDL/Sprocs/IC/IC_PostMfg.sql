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
    DECLARE @Type varchar(5), @DatePeriod int, @GLJournalID int, @Built money, @GLID int, @DeptID int, @BinICGLID int, @BinBranchID int,
        @BinDivisionID int, @BinGroupID int, @BranchID int, @DivisionID int, @GroupID int, @ICGLID int, @MatICGLID int;
    SELECT @Type = Type, @Number = MfgNumber, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description, @User = CreatorID,
        @ItemID = ItemID, @Serial = SerialNumber, @HeadQty = Quantity, @StockTypeID = StockTypeID, @Labor = ISNULL(Labor, 0),
        @Overhead = ISNULL(Overhead, 0), @BranchID = BranchID, @DivisionID = DivisionID, @GroupID = BalanceSheetGroupID, @ICGLID = IntercompanyGLID,
        @MatICGLID = MaterialIntercompanyGLID
    FROM ICMfgs WHERE MfgID = @vi_mfgID;
    -- the ledger: each material's account is credited at its bin's branch, the built item's account debited at its bins' branch;
    -- bins of another balance sheet group than the header's are settled through the intercompany accounts that the save set
    EXEC GL_PostJournal @vs_UserID = @User, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'I/C',
        @vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @ri_JournalID = @GLJournalID OUTPUT, @vi_TransTypeID = @TransTypeID;
    SET @Material = 0;
    SET @Built = 0;
    -- the materials leave their bins
    SET @Row = (SELECT MIN(MfgMaterialBinID) FROM ICMfgMaterialBins WHERE MfgID = @vi_mfgID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @MatItemID = m.ItemID, @MatSerial = m.SerialNumber, @MatStockTypeID = m.StockTypeID,
            @WarehouseID = b.WarehouseID, @BinID = b.BinID, @Qty = b.Quantity, @GLID = m.GLID, @DeptID = m.DeptID, @BinICGLID = b.IntercompanyGLID,
            @BinBranchID = b.BranchID, @BinDivisionID = b.DivisionID, @BinGroupID = b.BalanceSheetGroupID
        FROM ICMfgMaterialBins b INNER JOIN ICMfgMaterials m ON m.MfgID = b.MfgID AND m.DetailID = b.DetailID
        WHERE b.MfgMaterialBinID = @Row;
        SET @Neg = -@Qty;
        EXEC IC_UpdateInventory @vi_ItemID = @MatItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @MatStockTypeID,
            @vs_SerialNumber = @MatSerial, @vd_Quantity = @Neg, @vm_Cost = NULL, @vd_Date = @Date, @vi_Period = @Period,
            @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_mfgID, @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number,
            @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        SET @Material = @Material - @Total;
        UPDATE ICMfgMaterials SET Cost = ISNULL(Cost, 0) - @Total, Amount = ISNULL(Amount, 0) - @Total WHERE MfgID = @vi_mfgID AND DetailID = @DetailID;
        INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
        SELECT @GLJournalID, @Row * 10 + n, @Description, GLID, DeptID, BranchID, DivisionID, GroupID, Amount, @User FROM (
            SELECT 1 n, @GLID GLID, @DeptID DeptID, @BinBranchID BranchID, @BinDivisionID DivisionID, @BinGroupID GroupID, @Total Amount
            UNION ALL SELECT 2, @BinICGLID, NULL, @BinBranchID, @BinDivisionID, @BinGroupID, -@Total
            UNION ALL SELECT 3, @MatICGLID, NULL, @BranchID, @DivisionID, @GroupID, @Total) l
        WHERE GLID > 0 AND @Total <> 0 AND (n = 1 OR (@BinGroupID <> @GroupID AND @BinICGLID IS NOT NULL AND @MatICGLID IS NOT NULL));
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
        SELECT @WarehouseID = WarehouseID, @BinID = BinID, @Qty = Quantity, @BinICGLID = IntercompanyGLID, @BinBranchID = BranchID,
            @BinDivisionID = DivisionID, @BinGroupID = BalanceSheetGroupID
        FROM ICMfgBins WHERE MfgBinID = @Row;
        EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
            @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @UnitCost, @vd_Date = @Date, @vi_Period = @Period,
            @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_mfgID, @vi_DetailID = 0, @vs_TransactionNumber = @Number,
            @vs_Description = @Description, @vs_UserID = @User, @rm_TotalCost = @Total OUTPUT;
        SET @Built = @Built + @Total;
        INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
        SELECT @GLJournalID, @Row * 10 + n, @Description, GLID, DeptID, BranchID, DivisionID, GroupID, Amount, @User FROM (
            SELECT 5 n, InventoryGLID GLID, InventoryDeptID DeptID, @BinBranchID BranchID, @BinDivisionID DivisionID, @BinGroupID GroupID, @Total Amount
            FROM ICMfgs WHERE MfgID = @vi_mfgID
            UNION ALL SELECT 6, @BinICGLID, NULL, @BinBranchID, @BinDivisionID, @BinGroupID, -@Total
            UNION ALL SELECT 7, @ICGLID, NULL, @BranchID, @DivisionID, @GroupID, @Total) l
        WHERE GLID > 0 AND @Total <> 0 AND (n = 5 OR (@BinGroupID <> @GroupID AND @BinICGLID IS NOT NULL AND @ICGLID IS NOT NULL));
        SET @Row = (SELECT MIN(MfgBinID) FROM ICMfgBins WHERE MfgID = @vi_mfgID AND MfgBinID > @Row);
    END
    -- labor and overhead are credited to their accounts; what rounding keeps out of the built item's bins is its adjustment
    UPDATE ICMfgs SET AdjAmount = @Material + @Labor + @Overhead - @Built WHERE MfgID = @vi_mfgID;
    INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
    SELECT @GLJournalID, n, @Description, GLID, DeptID, @BranchID, @DivisionID, @GroupID, Amount, @User FROM (
        SELECT 1 n, LaborGLID GLID, LaborDeptID DeptID, -Labor Amount FROM ICMfgs WHERE MfgID = @vi_mfgID
        UNION ALL SELECT 2, OverheadGLID, OverheadDeptID, -Overhead FROM ICMfgs WHERE MfgID = @vi_mfgID
        UNION ALL SELECT 3, AdjGLID, AdjDeptID, AdjAmount FROM ICMfgs WHERE MfgID = @vi_mfgID) l
    WHERE GLID > 0 AND Amount <> 0;
    UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @GLJournalID
        AND d.GLID = GLAccounts.AccountID), 0)
    WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @GLJournalID);
    IF NOT EXISTS (SELECT 1 FROM GLJournalDetails WHERE JournalID = @GLJournalID) DELETE FROM GLJournal WHERE JournalID = @GLJournalID;
END
GO
