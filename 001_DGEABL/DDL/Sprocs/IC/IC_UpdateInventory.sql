CREATE PROCEDURE IC_UpdateInventory @vi_ItemID int, @vi_WarehouseID int, @vi_BinID int, @vi_StockTypeID int = NULL, @vs_SerialNumber varchar(50) = NULL,
    @vd_Quantity float, @vm_Cost money = NULL, @vd_Date datetime = NULL, @vi_Period int = NULL, @vi_TransactionTypeID int = NULL,
    @vi_TransactionID int = NULL, @vi_DetailID int = NULL, @vs_TransactionNumber varchar(50) = NULL, @vs_Description varchar(255) = NULL,
    @vs_UserID varchar(50) = NULL, @rm_TotalCost money = NULL OUTPUT
AS
BEGIN
    DECLARE @CostPoolID int;
    DECLARE @LookupID int;
    DECLARE @AvgCost money;
    DECLARE @Left float;
    DECLARE @LayerID int;
    DECLARE @LayerQty float;
    SET @rm_TotalCost = 0;
    IF ISNULL(@vd_Quantity, 0) = 0 RETURN;
    IF @vs_SerialNumber = '' SET @vs_SerialNumber = NULL;
    IF @vd_Date IS NULL SET @vd_Date = GETDATE();
    IF @vi_WarehouseID IS NULL SELECT @vi_WarehouseID = WarehouseID FROM ICBins WHERE BinID = @vi_BinID;
    IF @vi_StockTypeID IS NULL SELECT @vi_StockTypeID = StockTypeID FROM ICBins WHERE BinID = @vi_BinID;
    IF @vi_StockTypeID IS NULL SET @vi_StockTypeID = 1;
    SELECT @CostPoolID = CASE WHEN @vi_StockTypeID = 2 THEN ISNULL(DefectiveCostPoolID, CostPoolID) ELSE CostPoolID END
    FROM ICWarehouses WHERE WarehouseID = @vi_WarehouseID;
    SET @CostPoolID = ISNULL(@CostPoolID, 1);

    IF NOT EXISTS (SELECT 1 FROM ICItemWarehouses WHERE ItemID = @vi_ItemID AND WarehouseID = @vi_WarehouseID)
    BEGIN
        INSERT INTO ICItemWarehouses (ItemID, WarehouseID, OnHandQty, StandardQty, DefectiveQty, UnavailableQty, Allocated, TransferAllocated,
            PendingAllocated, Ordered, BackOrdered, OnHandCost, CreatorID, UpdatorID, CreateDate, LastUpdate)
        VALUES (@vi_ItemID, @vi_WarehouseID, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, @vs_UserID, @vs_UserID, GETDATE(), GETDATE());
    END
    IF NOT EXISTS (SELECT 1 FROM ICCostPoolItems WHERE CostPoolID = @CostPoolID AND ItemID = @vi_ItemID)
    BEGIN
        INSERT INTO ICCostPoolItems (CostPoolID, ItemID, Quantity, TotalCost, AvgCost) VALUES (@CostPoolID, @vi_ItemID, 0, 0, 0);
    END

    -- issues go out at the serial number's cost, else at the pool's average cost, unless a cost is given
    IF @vm_Cost IS NULL AND @vs_SerialNumber IS NOT NULL
        SELECT @vm_Cost = Cost FROM ICSerialNumbers WHERE ItemID = @vi_ItemID AND SerialNumber = @vs_SerialNumber;
    IF @vm_Cost IS NULL OR (@vd_Quantity < 0 AND @vm_Cost = 0)
    BEGIN
        SELECT @AvgCost = AvgCost FROM ICCostPoolItems WHERE CostPoolID = @CostPoolID AND ItemID = @vi_ItemID;
        SET @vm_Cost = ISNULL(@AvgCost, 0);
    END
    SET @rm_TotalCost = ROUND(@vd_Quantity * @vm_Cost, 2);

    UPDATE ICItemWarehouses SET
        OnHandQty = ISNULL(OnHandQty, 0) + @vd_Quantity,
        StandardQty = ISNULL(StandardQty, 0) + CASE WHEN @vi_StockTypeID = 1 THEN @vd_Quantity ELSE 0 END,
        DefectiveQty = ISNULL(DefectiveQty, 0) + CASE WHEN @vi_StockTypeID = 2 THEN @vd_Quantity ELSE 0 END,
        UnavailableQty = ISNULL(UnavailableQty, 0) + CASE WHEN @vi_StockTypeID = 3 THEN @vd_Quantity ELSE 0 END,
        OnHandCost = ISNULL(OnHandCost, 0) + @rm_TotalCost,
        LastCost = CASE WHEN @vd_Quantity > 0 THEN @vm_Cost ELSE LastCost END,
        LastCostDate = CASE WHEN @vd_Quantity > 0 THEN @vd_Date ELSE LastCostDate END,
        UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE ItemID = @vi_ItemID AND WarehouseID = @vi_WarehouseID;
    -- the item's own totals over all its warehouses
    UPDATE ICItems SET
        OnHandQty = ISNULL(OnHandQty, 0) + @vd_Quantity,
        StandardQty = ISNULL(StandardQty, 0) + CASE WHEN @vi_StockTypeID = 1 THEN @vd_Quantity ELSE 0 END,
        DefectiveQty = ISNULL(DefectiveQty, 0) + CASE WHEN @vi_StockTypeID = 2 THEN @vd_Quantity ELSE 0 END,
        UnavailableQty = ISNULL(UnavailableQty, 0) + CASE WHEN @vi_StockTypeID = 3 THEN @vd_Quantity ELSE 0 END,
        OnHandCost = ISNULL(OnHandCost, 0) + @rm_TotalCost,
        AvgCost = CASE WHEN ISNULL(OnHandQty, 0) + @vd_Quantity > 0
            THEN (ISNULL(OnHandCost, 0) + @rm_TotalCost) / (ISNULL(OnHandQty, 0) + @vd_Quantity) ELSE AvgCost END,
        LastCost = CASE WHEN @vd_Quantity > 0 THEN @vm_Cost ELSE LastCost END,
        LastCostDate = CASE WHEN @vd_Quantity > 0 THEN @vd_Date ELSE LastCostDate END
    WHERE ItemID = @vi_ItemID;

    UPDATE ICCostPoolItems SET
        Quantity = ISNULL(Quantity, 0) + @vd_Quantity,
        TotalCost = ISNULL(TotalCost, 0) + @rm_TotalCost,
        AvgCost = CASE WHEN ISNULL(Quantity, 0) + @vd_Quantity > 0
            THEN (ISNULL(TotalCost, 0) + @rm_TotalCost) / (ISNULL(Quantity, 0) + @vd_Quantity) ELSE AvgCost END
    WHERE CostPoolID = @CostPoolID AND ItemID = @vi_ItemID;

    IF @vd_Quantity > 0
    BEGIN
        INSERT INTO ICLayers (ItemID, CostPoolID, Date, Quantity, Cost, TotalCost, SourceReference, SourceTransactionTypeID)
        VALUES (@vi_ItemID, @CostPoolID, @vd_Date, @vd_Quantity, @vm_Cost, @rm_TotalCost, @vs_TransactionNumber, @vi_TransactionTypeID);
    END
    ELSE
    BEGIN
        -- issues consume the oldest layers first
        SET @Left = -@vd_Quantity;
        SET @LayerID = (SELECT TOP 1 LayerID FROM ICLayers WHERE ItemID = @vi_ItemID AND CostPoolID = @CostPoolID AND Quantity > 0 ORDER BY Date, LayerID);
        WHILE @Left > 0 AND @LayerID IS NOT NULL
        BEGIN
            SELECT @LayerQty = Quantity FROM ICLayers WHERE LayerID = @LayerID;
            IF @LayerQty > @Left
            BEGIN
                UPDATE ICLayers SET Quantity = Quantity - @Left, TotalCost = (Quantity - @Left) * Cost WHERE LayerID = @LayerID;
                SET @Left = 0;
            END
            ELSE
            BEGIN
                DELETE FROM ICLayers WHERE LayerID = @LayerID;
                SET @Left = @Left - @LayerQty;
            END
            SET @LayerID = (SELECT TOP 1 LayerID FROM ICLayers WHERE ItemID = @vi_ItemID AND CostPoolID = @CostPoolID AND Quantity > 0 ORDER BY Date, LayerID);
        END
    END

    IF @vs_SerialNumber IS NOT NULL
    BEGIN
        SELECT @LookupID = LookupID FROM ICSerialNumbers WHERE ItemID = @vi_ItemID AND SerialNumber = @vs_SerialNumber;
        IF @vd_Quantity > 0
        BEGIN
            IF @LookupID IS NULL
            BEGIN
                INSERT INTO ICSerialNumbers (ItemID, SerialNumber, Status, SubStatus, StockTypeID, WarehouseID, BinID, Cost, CreatorID, UpdatorID, CreateDate, LastUpdate)
                VALUES (@vi_ItemID, @vs_SerialNumber, 'S', '', @vi_StockTypeID, @vi_WarehouseID, @vi_BinID, @vm_Cost, @vs_UserID, @vs_UserID, GETDATE(), GETDATE());
                SET @LookupID = SCOPE_IDENTITY();
            END
            ELSE
            BEGIN
                UPDATE ICSerialNumbers SET Status = 'S', StockTypeID = @vi_StockTypeID, WarehouseID = @vi_WarehouseID, BinID = @vi_BinID, Cost = @vm_Cost,
                    UpdatorID = @vs_UserID, LastUpdate = GETDATE()
                WHERE LookupID = @LookupID;
            END
            INSERT INTO ICInventory (ItemID, WarehouseID, BinID, StockTypeID, SerialNumber, LookupID, Quantity, Cost, ReceiptDate, CreatorID, CreateDate)
            VALUES (@vi_ItemID, @vi_WarehouseID, @vi_BinID, @vi_StockTypeID, @vs_SerialNumber, @LookupID, @vd_Quantity, @vm_Cost, @vd_Date, @vs_UserID, GETDATE());
        END
        ELSE
        BEGIN
            UPDATE ICSerialNumbers SET Status = 'X', SubStatus = '', BinID = NULL, WarehouseID = NULL, GroupReservationID = NULL,
                LinkedTransactionNumber = NULL, UpdatorID = @vs_UserID, LastUpdate = GETDATE()
            WHERE LookupID = @LookupID;
            DELETE FROM ICInventory WHERE ItemID = @vi_ItemID AND BinID = @vi_BinID AND SerialNumber = @vs_SerialNumber;
        END
    END
    ELSE
    BEGIN
        IF EXISTS (SELECT 1 FROM ICInventory WHERE ItemID = @vi_ItemID AND BinID = @vi_BinID AND StockTypeID = @vi_StockTypeID AND SerialNumber IS NULL)
        BEGIN
            UPDATE ICInventory SET Quantity = Quantity + @vd_Quantity,
                Cost = CASE WHEN @vd_Quantity > 0 AND Quantity + @vd_Quantity <> 0 THEN (Quantity * Cost + @rm_TotalCost) / (Quantity + @vd_Quantity) ELSE Cost END
            WHERE ItemID = @vi_ItemID AND BinID = @vi_BinID AND StockTypeID = @vi_StockTypeID AND SerialNumber IS NULL;
        END
        ELSE
        BEGIN
            INSERT INTO ICInventory (ItemID, WarehouseID, BinID, StockTypeID, SerialNumber, LookupID, Quantity, Cost, ReceiptDate, CreatorID, CreateDate)
            VALUES (@vi_ItemID, @vi_WarehouseID, @vi_BinID, @vi_StockTypeID, NULL, NULL, @vd_Quantity, @vm_Cost, @vd_Date, @vs_UserID, GETDATE());
        END
        DELETE FROM ICInventory WHERE ItemID = @vi_ItemID AND BinID = @vi_BinID AND StockTypeID = @vi_StockTypeID AND SerialNumber IS NULL AND Quantity = 0;
    END

    INSERT INTO ICLedger (ItemID, WarehouseID, BinID, StockTypeID, SerialNumber, CostPoolID, Date, Period, TransactionTypeID, TransactionID, DetailID,
        TransactionNumber, Description, Quantity, Cost, TotalCost, CreatorID, CreateDate)
    VALUES (@vi_ItemID, @vi_WarehouseID, @vi_BinID, @vi_StockTypeID, @vs_SerialNumber, @CostPoolID, @vd_Date, @vi_Period, @vi_TransactionTypeID,
        @vi_TransactionID, @vi_DetailID, @vs_TransactionNumber, @vs_Description, @vd_Quantity, @vm_Cost, @rm_TotalCost, @vs_UserID, GETDATE());
END
GO
