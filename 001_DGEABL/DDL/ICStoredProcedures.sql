CREATE PROCEDURE IC_ModelCategories_Load @vi_ModelCategoryID int
AS
BEGIN
    SELECT * FROM ICModelCategories WHERE ModelCategoryID = @vi_ModelCategoryID;
END
GO
CREATE PROCEDURE IC_ModelCategories_Insert @vi_ModelCategoryID int OUTPUT, @vs_ModelCategory varchar(15), @vs_Description varchar(50), @vb_Active bit,
    @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO ICModelCategories (ModelCategory, Description, Active, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_ModelCategory, @vs_Description, @vb_Active, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_ModelCategoryID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE IC_ModelCategories_Update @vi_ModelCategoryID int, @vs_ModelCategory varchar(15), @vs_Description varchar(50), @vb_Active bit,
    @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE ICModelCategories SET ModelCategory = @vs_ModelCategory, Description = @vs_Description, Active = @vb_Active, UpdatorID = @vs_UpdatorID,
        LastUpdate = GETDATE()
    WHERE ModelCategoryID = @vi_ModelCategoryID;
END
GO
CREATE PROCEDURE IC_ModelCategories_Delete @vb_Success bit OUTPUT, @vi_ModelCategoryID int
AS
BEGIN
    SET @vb_Success = 0;
    IF EXISTS (SELECT 1 FROM ICModels WHERE ModelCategoryID = @vi_ModelCategoryID) RETURN;
    DELETE FROM ICModelCategories WHERE ModelCategoryID = @vi_ModelCategoryID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE IC_ReturnCodes_Load @vi_ReturnCodeID int
AS
BEGIN
    SELECT * FROM ICReturnCodes WHERE ReturnCodeID = @vi_ReturnCodeID;
END
GO
CREATE PROCEDURE IC_ReturnCodes_Insert @vi_ReturnCodeID int OUTPUT, @vi_ReturnCode varchar(15), @vs_Description varchar(50), @vi_StockTypeID int,
    @vb_AllowCostOverride bit, @vb_Active bit, @vi_CostingTypeFlag int, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO ICReturnCodes (ReturnCode, Description, StockTypeID, AllowCostOverride, Active, CostingTypeFlag, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_ReturnCode, @vs_Description, @vi_StockTypeID, @vb_AllowCostOverride, @vb_Active, @vi_CostingTypeFlag, @vs_UpdatorID, @vs_UpdatorID,
        GETDATE(), GETDATE());
    SET @vi_ReturnCodeID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE IC_ReturnCodes_Update @vi_ReturnCodeID int, @vi_ReturnCode varchar(15), @vs_Description varchar(50), @vi_StockTypeID int,
    @vb_AllowCostOverride bit, @vb_Active bit, @vi_CostingTypeFlag int, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE ICReturnCodes SET ReturnCode = @vi_ReturnCode, Description = @vs_Description, StockTypeID = @vi_StockTypeID,
        AllowCostOverride = @vb_AllowCostOverride, Active = @vb_Active, CostingTypeFlag = @vi_CostingTypeFlag, UpdatorID = @vs_UpdatorID,
        LastUpdate = GETDATE()
    WHERE ReturnCodeID = @vi_ReturnCodeID;
END
GO
CREATE PROCEDURE IC_ReturnCodes_Delete @vi_ReturnCodeID int
AS
BEGIN
    DELETE FROM GLBranchWarehouses WHERE TypeID = 1 AND LinkID = @vi_ReturnCodeID;
    DELETE FROM ICReturnCodes WHERE ReturnCodeID = @vi_ReturnCodeID;
END
GO
CREATE PROCEDURE IC_AdjustmentCode_Save @vi_AdjustmentCodeID int OUTPUT, @vs_AdjustmentCode varchar(15), @vs_Description varchar(255),
    @vb_UseOverrideGLID bit, @vi_GLID int, @vb_UseOverrideDeptID bit, @vi_DeptID int, @vb_Active bit, @vs_User varchar(50)
AS
BEGIN
    IF @vi_AdjustmentCodeID IS NULL OR NOT EXISTS (SELECT 1 FROM ICAdjustmentCodes WHERE AdjustmentCodeID = @vi_AdjustmentCodeID)
    BEGIN
        INSERT INTO ICAdjustmentCodes (AdjustmentCode, Description, UseOverrideGLID, GLID, UseOverrideDeptID, DeptID, Active, CreatorID, UpdatorID,
            CreateDate, LastUpdate)
        VALUES (@vs_AdjustmentCode, @vs_Description, @vb_UseOverrideGLID, @vi_GLID, @vb_UseOverrideDeptID, @vi_DeptID, @vb_Active, @vs_User, @vs_User,
            GETDATE(), GETDATE());
        SET @vi_AdjustmentCodeID = SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE ICAdjustmentCodes SET AdjustmentCode = @vs_AdjustmentCode, Description = @vs_Description, UseOverrideGLID = @vb_UseOverrideGLID,
            GLID = @vi_GLID, UseOverrideDeptID = @vb_UseOverrideDeptID, DeptID = @vi_DeptID, Active = @vb_Active, UpdatorID = @vs_User,
            LastUpdate = GETDATE()
        WHERE AdjustmentCodeID = @vi_AdjustmentCodeID;
    END
END
GO
CREATE PROCEDURE IC_SerialNumber_Load @vi_LookupID int, @vi_ItemID int = NULL, @vs_SerialNumber varchar(50) = NULL
AS
BEGIN
    SELECT s.LookupID, s.ItemID, s.SerialNumber, s.Status,
        CASE s.Status WHEN 'S' THEN 'In Stock' WHEN 'X' THEN 'Out of Stock' ELSE '' END AS StatusDesc,
        s.Cost, i.Item, i.Description AS ItemDesc, s.BinID, b.WarehouseID, b.Bin, w.Warehouse, e.EquipmentID, e.EquipmentNumber
    FROM ICSerialNumbers s
        INNER JOIN ICItems i ON i.ItemID = s.ItemID
        LEFT JOIN ICBins b ON b.BinID = s.BinID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
        LEFT JOIN SCEquipments e ON e.SerialNumberID = s.LookupID
    WHERE (s.LookupID = @vi_LookupID)
        OR (ISNULL(@vi_LookupID, -1) <= 0 AND s.ItemID = @vi_ItemID AND s.SerialNumber = @vs_SerialNumber);
END
GO
CREATE PROCEDURE IC_SerialNumber_Save @vi_LookupID int, @vs_NewSerialNumber varchar(50)
AS
BEGIN
    DECLARE @ItemID int;
    DECLARE @Old varchar(50);
    SELECT @ItemID = ItemID, @Old = SerialNumber FROM ICSerialNumbers WHERE LookupID = @vi_LookupID;
    UPDATE ICSerialNumbers SET SerialNumber = @vs_NewSerialNumber, LastUpdate = GETDATE() WHERE LookupID = @vi_LookupID;
    UPDATE ICInventory SET SerialNumber = @vs_NewSerialNumber WHERE LookupID = @vi_LookupID;
    UPDATE SCEquipments SET SerialNumber = @vs_NewSerialNumber WHERE SerialNumberID = @vi_LookupID;
END
GO
CREATE PROCEDURE IC_Bins_Load @vi_BinID int
AS
BEGIN
    SELECT b.*, w.Warehouse, w.Description AS WarehouseDesc FROM ICBins b LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
    WHERE b.BinID = @vi_BinID;
END
GO
CREATE PROCEDURE IC_CopyWarehouseSettings @vi_DestWarehouseID int, @vi_SourceWarehouseID int, @vs_UserID varchar(50)
AS
BEGIN
    DECLARE @Src int;
    DECLARE @NewID int;
    -- bins of the source warehouse that the destination lacks (by name) are created there
    SET @Src = (SELECT MIN(s.BinID) FROM ICBins s WHERE s.WarehouseID = @vi_SourceWarehouseID
        AND NOT EXISTS (SELECT 1 FROM ICBins d WHERE d.WarehouseID = @vi_DestWarehouseID AND d.Bin = s.Bin));
    WHILE @Src IS NOT NULL
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM CoCounters WHERE TableName = 'ICBins' AND ColumnName = 'BinID')
            INSERT INTO CoCounters (TableName, ColumnName, Counter) SELECT 'ICBins', 'BinID', ISNULL(MAX(BinID), 0) FROM ICBins;
        EXEC Co_GetCounter @vs_TableName = 'ICBins', @vs_ColumnName = 'BinID', @vi_Counter = @NewID OUTPUT;
        INSERT INTO ICBins (BinID, WarehouseID, Bin, Description, StockTypeID, ProtectionFlag, PickOrder, Active, CreatorID, UpdatorID, LastUpdate)
        SELECT @NewID, @vi_DestWarehouseID, Bin, Description, StockTypeID, ProtectionFlag, PickOrder, Active, @vs_UserID, @vs_UserID, GETDATE()
        FROM ICBins WHERE BinID = @Src;
        SET @Src = (SELECT MIN(s.BinID) FROM ICBins s WHERE s.WarehouseID = @vi_SourceWarehouseID AND s.BinID > @Src
            AND NOT EXISTS (SELECT 1 FROM ICBins d WHERE d.WarehouseID = @vi_DestWarehouseID AND d.Bin = s.Bin));
    END
    INSERT INTO ICItemWarehouses (ItemID, WarehouseID, StockingCodeID, StockMin, StockMax, AllowAutoStockQtyUpdates, OnHandQty, StandardQty,
        DefectiveQty, UnavailableQty, Allocated, TransferAllocated, PendingAllocated, Ordered, BackOrdered, OnHandCost, CreatorID, UpdatorID,
        CreateDate, LastUpdate)
    SELECT s.ItemID, @vi_DestWarehouseID, s.StockingCodeID, s.StockMin, s.StockMax, s.AllowAutoStockQtyUpdates, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0,
        @vs_UserID, @vs_UserID, GETDATE(), GETDATE()
    FROM ICItemWarehouses s
    WHERE s.WarehouseID = @vi_SourceWarehouseID
        AND NOT EXISTS (SELECT 1 FROM ICItemWarehouses d WHERE d.WarehouseID = @vi_DestWarehouseID AND d.ItemID = s.ItemID);
    UPDATE ICItemWarehouses SET
        StockingCodeID = (SELECT s.StockingCodeID FROM ICItemWarehouses s WHERE s.WarehouseID = @vi_SourceWarehouseID AND s.ItemID = ICItemWarehouses.ItemID),
        StockMin = (SELECT s.StockMin FROM ICItemWarehouses s WHERE s.WarehouseID = @vi_SourceWarehouseID AND s.ItemID = ICItemWarehouses.ItemID),
        StockMax = (SELECT s.StockMax FROM ICItemWarehouses s WHERE s.WarehouseID = @vi_SourceWarehouseID AND s.ItemID = ICItemWarehouses.ItemID),
        UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE WarehouseID = @vi_DestWarehouseID
        AND ItemID IN (SELECT ItemID FROM ICItemWarehouses WHERE WarehouseID = @vi_SourceWarehouseID);
END
GO
CREATE PROCEDURE IC_Costing_UpdateWarehouseCosting @vi_BalanceSheetGroupID int, @vi_WarehouseID int, @vb_TrackCostsSeparately bit,
    @vb_ExcludeFromAvgCost bit, @vb_ExcludeFromOnHandQty bit
AS
BEGIN
    DECLARE @CostPoolID int;
    DECLARE @Warehouse varchar(50);
    SELECT @Warehouse = Warehouse FROM ICWarehouses WHERE WarehouseID = @vi_WarehouseID;
    IF @vb_TrackCostsSeparately = 1
    BEGIN
        SET @CostPoolID = (SELECT MIN(CostPoolID) FROM ICCostPools WHERE WarehouseID = @vi_WarehouseID);
        IF @CostPoolID IS NULL
        BEGIN
            SET @CostPoolID = ISNULL((SELECT MAX(CostPoolID) FROM ICCostPools), 0) + 1;
            INSERT INTO ICCostPools (CostPoolID, CostPool, Description, WarehouseID)
            VALUES (@CostPoolID, 'Warehouse (' + @Warehouse + ')', 'Warehouse (' + @Warehouse + ') cost pool', @vi_WarehouseID);
        END
    END
    ELSE
    BEGIN
        SET @CostPoolID = (SELECT MIN(CostPoolID) FROM ICCostPools WHERE WarehouseID IS NULL);
        SET @CostPoolID = ISNULL(@CostPoolID, 1);
    END
    UPDATE ICWarehouses SET BalanceSheetGroupID = @vi_BalanceSheetGroupID, TrackCostsSeparately = @vb_TrackCostsSeparately,
        ExcludeFromAvgCost = @vb_ExcludeFromAvgCost, ExcludeFromOnHandQty = @vb_ExcludeFromOnHandQty, CostPoolID = @CostPoolID,
        DefectiveCostPoolID = @CostPoolID
    WHERE WarehouseID = @vi_WarehouseID;
END
GO
CREATE PROCEDURE IC_GetOnHandQtyByWarehouse @vd_Qty float OUTPUT, @vi_ItemID int, @vi_WarehouseID int = NULL, @vi_BinID int = NULL,
    @vi_StockTypeID int = NULL
AS
BEGIN
    SET @vd_Qty = ISNULL((SELECT SUM(Quantity) FROM ICInventory
        WHERE ItemID = @vi_ItemID AND (@vi_WarehouseID IS NULL OR WarehouseID = @vi_WarehouseID) AND (@vi_BinID IS NULL OR BinID = @vi_BinID)
            AND (@vi_StockTypeID IS NULL OR StockTypeID = @vi_StockTypeID)), 0);
END
GO
CREATE PROCEDURE IC_GetInventorySerialized @vi_ItemID int, @vs_SerialNumber varchar(50), @vb_InStock bit = 1
AS
BEGIN
    SELECT s.ItemID, s.LookupID, s.AssetID, s.StockTypeID, ISNULL(s.WarehouseID, b.WarehouseID) AS WarehouseID, s.BinID, ISNULL(b.Bin, '') AS Bin,
        ISNULL(b.Description, '') AS BinDesc, ISNULL(w.Warehouse, '') AS Warehouse, ISNULL(w.Description, '') AS WarehouseDesc,
        ISNULL(inv.Quantity, 0) AS Quantity, ISNULL(w.WarehouseTypeID, 0) AS WarehouseTypeID, ISNULL(b.ProtectionFlag, 0) AS BinProtectionFlag,
        ISNULL(wt.ProtectionFlag, 0) AS WarehouseProtectionFlag, ISNULL(w.BranchID, 0) AS BranchID, s.Cost, s.Status, s.SubStatus
    FROM ICSerialNumbers s
        LEFT JOIN ICInventory inv ON inv.LookupID = s.LookupID
        LEFT JOIN ICBins b ON b.BinID = s.BinID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
        LEFT JOIN ICWarehouseTypes wt ON wt.WarehouseTypeID = w.WarehouseTypeID
    WHERE s.ItemID = @vi_ItemID AND s.SerialNumber = @vs_SerialNumber AND (@vb_InStock = 0 OR s.Status = 'S');
END
GO
CREATE PROCEDURE IC_InvLocation @vi_ItemID int, @vs_SerialNumbersToExclude varchar(max) = '', @vs_SerialNumberStatusExclude varchar(50) = '',
    @vs_SerialNumberLinkedTransactionNumberInclude varchar(50) = '', @vi_GroupReservationIDToInclude int = NULL,
    @vs_StockTypeIDsToInclude varchar(255) = '', @vi_WarehouseProtectionFlag int = 63, @vi_BinProtectionFlag int = 1,
    @vs_BranchIDs varchar(max) = '', @vi_SpecificWarehouseID int = NULL, @vb_ShowHostAndAccessories bit = 0, @vb_QueryFullHeaderInfo bit = 1,
    @vs_DefaultBinTranType varchar(10) = '', @vi_BranchFilterMode int = 0
AS
BEGIN
    DECLARE @Branches varchar(max);
    SET @Branches = ',' + REPLACE(REPLACE(REPLACE(ISNULL(@vs_BranchIDs, ''), '(', ''), ')', ''), ' ', '') + ',';
    IF ISNULL(@vi_SpecificWarehouseID, 0) <= 0 SET @vi_SpecificWarehouseID = NULL;
    SELECT i.Item, '' AS PrefMfgNumber, i.Serialized, ISNULL(u.TextID, '') AS UM, ISNULL(cpi.AvgCost, ISNULL(i.AvgCost, 0)) AS AvgCost,
        ISNULL(q.OnHandCost, 0) AS OnHandCost, ISNULL(q.StandardQty, 0) AS StandardQty, ISNULL(q.OnHandQty, 0) AS OnHandQty,
        ISNULL(q.Allocated, 0) AS Allocated, ISNULL(q.BackOrdered, 0) AS BackOrdered, ISNULL(q.Ordered, 0) AS Ordered,
        ISNULL(q.UnavailableQty, 0) AS UnavailableQty, ISNULL(q.DefectiveQty, 0) AS DefectiveQty, ISNULL(m.IsHost, 0) AS IsHost,
        ISNULL(m.IsAccessory, 0) AS IsAccessory, ISNULL(i.OEMNumber, '') AS OEMNumber
    FROM ICItems i
        LEFT JOIN ICUnits u ON u.ID = i.UMID
        LEFT JOIN ICModels m ON m.ModelID = i.ModelID
        LEFT JOIN ICCostPoolItems cpi ON cpi.CostPoolID = 1 AND cpi.ItemID = i.ItemID
        LEFT JOIN (SELECT ItemID, SUM(OnHandCost) AS OnHandCost, SUM(StandardQty) AS StandardQty, SUM(OnHandQty) AS OnHandQty,
                SUM(Allocated) AS Allocated, SUM(BackOrdered) AS BackOrdered, SUM(Ordered) AS Ordered, SUM(UnavailableQty) AS UnavailableQty,
                SUM(DefectiveQty) AS DefectiveQty
            FROM ICItemWarehouses WHERE ItemID = @vi_ItemID AND (@vi_SpecificWarehouseID IS NULL OR WarehouseID = @vi_SpecificWarehouseID)
            GROUP BY ItemID) q ON q.ItemID = i.ItemID
    WHERE i.ItemID = @vi_ItemID;
    SELECT ISNULL(b.PickOrder, 0) AS BinPickOrder, inv.ReceiptDate, ISNULL(inv.LookupID, 0) AS LookupID, inv.ItemID, inv.StockTypeID,
        w.WarehouseTypeID, ISNULL(wt.WarehouseType, '') AS WarehouseType, inv.WarehouseID, w.Warehouse, w.Description AS WarehouseDescription,
        inv.BinID, b.Bin, b.Description AS BinDescription, inv.Quantity, 0 AS Picketed,
        CASE WHEN EXISTS (SELECT 1 FROM ICItemBinDefaults d WHERE d.ItemID = inv.ItemID AND d.BinID = inv.BinID) THEN 1 ELSE 0 END AS IsItemDefaultBin,
        CASE WHEN w.DefaultStandardBinID = inv.BinID THEN 1 ELSE 0 END AS IsWarehouseDefaultBin, ISNULL(inv.SerialNumber, '') AS SerialNumber,
        ISNULL(iw.StandardQty, 0) - ISNULL(iw.Allocated, 0) - ISNULL(iw.TransferAllocated, 0) - ISNULL(iw.PendingAllocated, 0) AS WarehouseAvailable,
        ISNULL(ib.Allocated, 0) + ISNULL(ib.PendingAllocated, 0) AS BinAllocated, inv.Cost, ISNULL(s.SubStatus, '') AS SubStatus, '' AS tvFields,
        1 AS ConvFactor, ISNULL(u.TextID, '') AS UM, s.LinkedTransactionNumber, e.EquipmentID, e.EquipmentNumber
    FROM ICInventory inv
        INNER JOIN ICBins b ON b.BinID = inv.BinID
        INNER JOIN ICWarehouses w ON w.WarehouseID = inv.WarehouseID
        INNER JOIN ICItems i ON i.ItemID = inv.ItemID
        LEFT JOIN ICUnits u ON u.ID = i.UMID
        LEFT JOIN ICWarehouseTypes wt ON wt.WarehouseTypeID = w.WarehouseTypeID
        LEFT JOIN ICItemWarehouses iw ON iw.ItemID = inv.ItemID AND iw.WarehouseID = inv.WarehouseID
        LEFT JOIN ICItemBins ib ON ib.ItemID = inv.ItemID AND ib.BinID = inv.BinID
        LEFT JOIN ICSerialNumbers s ON s.LookupID = inv.LookupID
        LEFT JOIN SCEquipments e ON e.SerialNumberID = inv.LookupID
    WHERE inv.ItemID = @vi_ItemID AND inv.Quantity <> 0
        AND (@vi_SpecificWarehouseID IS NULL OR inv.WarehouseID = @vi_SpecificWarehouseID)
        AND (wt.ProtectionFlag IS NULL OR (@vi_WarehouseProtectionFlag & wt.ProtectionFlag) = wt.ProtectionFlag)
        AND (@vi_BinProtectionFlag & ISNULL(b.ProtectionFlag, 1)) = ISNULL(b.ProtectionFlag, 1)
        AND (ISNULL(@vs_StockTypeIDsToInclude, '') = '' OR ',' + REPLACE(@vs_StockTypeIDsToInclude, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(10), inv.StockTypeID) + ',%')
        AND (@Branches = ',,' OR @vi_BranchFilterMode = 0 AND @Branches = ',,' OR @Branches LIKE '%,' + CONVERT(varchar(10), w.BranchID) + ',%' OR w.ShowInAllBranches = 1)
        AND (inv.SerialNumber IS NULL OR ISNULL(@vs_SerialNumbersToExclude, '') = ''
            OR @vs_SerialNumbersToExclude NOT LIKE '%''' + inv.SerialNumber + '''%')
        AND (s.LookupID IS NULL OR ISNULL(s.SubStatus, '') <> 'A' OR s.LinkedTransactionNumber = @vs_SerialNumberLinkedTransactionNumberInclude
            OR s.GroupReservationID = @vi_GroupReservationIDToInclude)
    ORDER BY w.Warehouse, ISNULL(b.PickOrder, 0), b.Bin, inv.SerialNumber;
END
GO
CREATE PROCEDURE IC_GroupReservations_Insert @vs_UserID varchar(50), @vi_TransactionTypeID int, @ri_GroupReservationID int OUTPUT
AS
BEGIN
    INSERT INTO ICGroupReservations (TransactionTypeID, CreatorID, CreateDate) VALUES (@vi_TransactionTypeID, @vs_UserID, GETDATE());
    SET @ri_GroupReservationID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE IC_GroupReservations_Delete @vi_GroupReservationID int
AS
BEGIN
    DELETE FROM ICReservations WHERE GroupReservationID = @vi_GroupReservationID;
    DELETE FROM POReservations WHERE GroupReservationID = @vi_GroupReservationID;
    DELETE FROM ICTransferOrderReservations WHERE GroupReservationID = @vi_GroupReservationID;
    UPDATE ICSerialNumbers SET SubStatus = '', GroupReservationID = NULL, LinkedTransactionNumber = NULL
    WHERE GroupReservationID = @vi_GroupReservationID;
    DELETE FROM ICGroupReservations WHERE GroupReservationID = @vi_GroupReservationID;
END
GO
CREATE PROCEDURE IC_SerialNumberSetAllocated @vi_ItemID int, @vs_SerialNumber varchar(64), @vb_Allocate bit, @vb_AllocateForReturn bit = 0,
    @vs_UserID varchar(50), @vs_LinkedTransactionNumber varchar(64) = NULL, @vi_SOID int = NULL, @vi_CallID int = NULL,
    @vi_GroupReservationID int = NULL
AS
BEGIN
    IF @vb_Allocate = 1
    BEGIN
        UPDATE ICSerialNumbers SET SubStatus = 'A', LinkedTransactionNumber = @vs_LinkedTransactionNumber,
            GroupReservationID = CASE WHEN ISNULL(@vi_GroupReservationID, 0) > 0 THEN @vi_GroupReservationID ELSE NULL END,
            UpdatorID = @vs_UserID, LastUpdate = GETDATE()
        WHERE ItemID = @vi_ItemID AND SerialNumber = @vs_SerialNumber;
    END
    ELSE
    BEGIN
        UPDATE ICSerialNumbers SET SubStatus = '', LinkedTransactionNumber = NULL, GroupReservationID = NULL, UpdatorID = @vs_UserID,
            LastUpdate = GETDATE()
        WHERE ItemID = @vi_ItemID AND SerialNumber = @vs_SerialNumber
            AND (@vs_LinkedTransactionNumber IS NULL OR LinkedTransactionNumber IS NULL OR LinkedTransactionNumber = @vs_LinkedTransactionNumber);
    END
END
GO
CREATE PROCEDURE IC_Items_Merge @vi_MergeID int, @vi_MergeIntoID int, @vb_VerifyMode bit, @vs_User varchar(50), @ri_Msg_Severity int OUTPUT
AS
BEGIN
    SET @ri_Msg_Severity = 0;
    IF @vi_MergeID = @vi_MergeIntoID OR NOT EXISTS (SELECT 1 FROM ICItems WHERE ItemID = @vi_MergeID)
        OR NOT EXISTS (SELECT 1 FROM ICItems WHERE ItemID = @vi_MergeIntoID)
    BEGIN
        SET @ri_Msg_Severity = 2;
        SELECT 'Both items must exist and differ.' AS Message, @vi_MergeID AS ItemID;
        RETURN;
    END
    IF EXISTS (SELECT 1 FROM ICItems a INNER JOIN ICItems b ON b.ItemID = @vi_MergeIntoID WHERE a.ItemID = @vi_MergeID AND a.Serialized <> b.Serialized)
    BEGIN
        SET @ri_Msg_Severity = 2;
        SELECT 'A serialized item can only be merged into a serialized item.' AS Message, @vi_MergeID AS ItemID;
        RETURN;
    END
    IF @vb_VerifyMode = 0
    BEGIN
        UPDATE ICInventory SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE ICLedger SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE ICSerialNumbers SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE ICLayers SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE SOOrderDetails SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE SOQuoteDetails SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE POOrderDetails SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE SCEquipments SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE SCContractDetails SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE ICItemMaterials SET ItemID = @vi_MergeIntoID WHERE ItemID = @vi_MergeID;
        UPDATE ICItemMaterials SET MaterialID = @vi_MergeIntoID WHERE MaterialID = @vi_MergeID;
        UPDATE ICItemWarehouses SET
            OnHandQty = OnHandQty + ISNULL((SELECT m.OnHandQty FROM ICItemWarehouses m WHERE m.ItemID = @vi_MergeID AND m.WarehouseID = ICItemWarehouses.WarehouseID), 0),
            StandardQty = StandardQty + ISNULL((SELECT m.StandardQty FROM ICItemWarehouses m WHERE m.ItemID = @vi_MergeID AND m.WarehouseID = ICItemWarehouses.WarehouseID), 0),
            DefectiveQty = DefectiveQty + ISNULL((SELECT m.DefectiveQty FROM ICItemWarehouses m WHERE m.ItemID = @vi_MergeID AND m.WarehouseID = ICItemWarehouses.WarehouseID), 0),
            UnavailableQty = UnavailableQty + ISNULL((SELECT m.UnavailableQty FROM ICItemWarehouses m WHERE m.ItemID = @vi_MergeID AND m.WarehouseID = ICItemWarehouses.WarehouseID), 0),
            OnHandCost = OnHandCost + ISNULL((SELECT m.OnHandCost FROM ICItemWarehouses m WHERE m.ItemID = @vi_MergeID AND m.WarehouseID = ICItemWarehouses.WarehouseID), 0)
        WHERE ItemID = @vi_MergeIntoID;
        UPDATE ICItemWarehouses SET ItemID = @vi_MergeIntoID
        WHERE ItemID = @vi_MergeID AND WarehouseID NOT IN (SELECT WarehouseID FROM ICItemWarehouses WHERE ItemID = @vi_MergeIntoID);
        DELETE FROM ICItemWarehouses WHERE ItemID = @vi_MergeID;
        DELETE FROM ICItemBins WHERE ItemID = @vi_MergeID;
        DELETE FROM ICCostPoolItems WHERE ItemID = @vi_MergeID;
        DELETE FROM ICItemPrices WHERE ItemID = @vi_MergeID;
        DELETE FROM ICItemUnits WHERE ItemID = @vi_MergeID;
        DELETE FROM ICItemVendors WHERE ItemID = @vi_MergeID;
        DELETE FROM ICItemBinDefaults WHERE ItemID = @vi_MergeID;
        DELETE FROM ICItems WHERE ItemID = @vi_MergeID;
    END
    SELECT 'x' AS Message, ItemID FROM ICItems WHERE 1 = 0;
END
GO
CREATE PROCEDURE IC_Models_Merge @vi_MergeID int, @vi_MergeIntoID int, @vb_VerifyMode bit, @vs_User varchar(50), @ri_Msg_Severity int OUTPUT
AS
BEGIN
    SET @ri_Msg_Severity = 0;
    IF @vi_MergeID = @vi_MergeIntoID OR NOT EXISTS (SELECT 1 FROM ICModels WHERE ModelID = @vi_MergeID)
        OR NOT EXISTS (SELECT 1 FROM ICModels WHERE ModelID = @vi_MergeIntoID)
    BEGIN
        SET @ri_Msg_Severity = 2;
        SELECT 'Both models must exist and differ.' AS Message, @vi_MergeID AS ModelID;
        RETURN;
    END
    IF @vb_VerifyMode = 0
    BEGIN
        UPDATE ICItems SET ModelID = @vi_MergeIntoID WHERE ModelID = @vi_MergeID;
        UPDATE SCEquipments SET ModelID = @vi_MergeIntoID WHERE ModelID = @vi_MergeID;
        UPDATE MTModelMeters SET ModelID = @vi_MergeIntoID WHERE ModelID = @vi_MergeID
            AND MeterTypeID NOT IN (SELECT MeterTypeID FROM MTModelMeters WHERE ModelID = @vi_MergeIntoID);
        DELETE FROM MTModelMeters WHERE ModelID = @vi_MergeID;
        DELETE FROM ICModels WHERE ModelID = @vi_MergeID;
    END
    SELECT 'x' AS Message, ModelID FROM ICModels WHERE 1 = 0;
END
GO
CREATE PROCEDURE IC_GetLastSalesServiceInvoiceInfo @TransDate datetime, @CustomerId int, @ItemId int, @EquipmentId int = NULL
AS
BEGIN
    -- sales come from posted fulfillments, service from posted service reports
    SELECT MAX(t.Date) AS Date, SUM(t.IsSale) AS Sales, SUM(1 - t.IsSale) AS Service, ISNULL(SUM(t.Quantity), 0) AS AdjustedQuantity,
        CASE WHEN SUM(t.Quantity) <> 0 THEN SUM(t.Amount) / SUM(t.Quantity) ELSE 0 END AS AveragePrice
    FROM (SELECT f.Date, 1 AS IsSale, d.Quantity, d.Quantity * d.Price AS Amount
            FROM SOFulfills f INNER JOIN SOFulFillDetails d ON d.FulfillID = f.FulfillID
            WHERE f.CustomerID = @CustomerId AND d.ItemID = @ItemId AND f.Date <= @TransDate AND ISNULL(f.Void, 0) = 0
                AND (@EquipmentId IS NULL OR d.EquipmentID = @EquipmentId)
          UNION ALL
          SELECT r.Date, 0 AS IsSale, m.Quantity, m.Quantity * m.Price AS Amount
            FROM SCReports r INNER JOIN SCReportMaterials m ON m.ReportID = r.ReportID
            WHERE r.CustomerID = @CustomerId AND m.ItemID = @ItemId AND r.Date <= @TransDate
                AND (@EquipmentId IS NULL OR r.EquipmentID = @EquipmentId)) t
    HAVING COUNT(*) > 0;
END
GO
CREATE PROCEDURE IC_PostTransactionLinks @vi_ReceiptID int, @vi_TransferID int
AS
BEGIN
    -- reservations held on purchase or transfer order lines are released once the goods arrive
    IF ISNULL(@vi_ReceiptID, -1) > 0
    BEGIN
        UPDATE POReservations SET Quantity = Quantity -
            (SELECT SUM(d.Quantity) FROM POReceiptDetails d WHERE d.ReceiptID = @vi_ReceiptID AND d.POID = POReservations.POID
                AND d.PODetailID = POReservations.PODetailID)
        WHERE EXISTS (SELECT 1 FROM POReceiptDetails d WHERE d.ReceiptID = @vi_ReceiptID AND d.POID = POReservations.POID
                AND d.PODetailID = POReservations.PODetailID);
        DELETE FROM POReservations WHERE Quantity <= 0;
    END
    IF ISNULL(@vi_TransferID, -1) > 0
    BEGIN
        UPDATE ICTransferOrderReservations SET Quantity = Quantity -
            (SELECT SUM(d.Quantity) FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.TOID = ICTransferOrderReservations.TOID
                AND d.TODetailID = ICTransferOrderReservations.TODetailID)
        WHERE EXISTS (SELECT 1 FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.TOID = ICTransferOrderReservations.TOID
                AND d.TODetailID = ICTransferOrderReservations.TODetailID);
        DELETE FROM ICTransferOrderReservations WHERE Quantity <= 0;
    END
END
GO
CREATE PROCEDURE IC_PostPOTransactionLinks @vi_TransferID int, @vi_POID int
AS
BEGIN
    -- a return's stock moved out for the vendor counts, in the order's (negative) sign, as transferred and as transferred and
    -- shipped, which the RTV shipment takes, on the order's bins and lines
    UPDATE POOrderDetailBins SET Transferred = ISNULL(Transferred, 0) -
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.PODetailBinID = POOrderDetailBins.PODetailBinID),
        TransferredAndShipped = ISNULL(TransferredAndShipped, 0) -
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.PODetailBinID = POOrderDetailBins.PODetailBinID)
    WHERE PODetailBinID IN (SELECT PODetailBinID FROM ICTransferDetails WHERE TransferID = @vi_TransferID AND PODetailBinID IS NOT NULL);
    UPDATE POOrderDetails SET Transferred = ISNULL(Transferred, 0) -
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d INNER JOIN POOrderDetailBins b ON b.PODetailBinID = d.PODetailBinID
            WHERE d.TransferID = @vi_TransferID AND b.POID = POOrderDetails.POID AND b.DetailID = POOrderDetails.DetailID),
        TransferredAndShipped = ISNULL(TransferredAndShipped, 0) -
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d INNER JOIN POOrderDetailBins b ON b.PODetailBinID = d.PODetailBinID
            WHERE d.TransferID = @vi_TransferID AND b.POID = POOrderDetails.POID AND b.DetailID = POOrderDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM ICTransferDetails d INNER JOIN POOrderDetailBins b ON b.PODetailBinID = d.PODetailBinID
            WHERE d.TransferID = @vi_TransferID AND b.POID = POOrderDetails.POID AND b.DetailID = POOrderDetails.DetailID);
END
GO
CREATE PROCEDURE TO_GetAvailableTransferOrdersLinks @vi_ItemID int, @vi_ShipToCustomerID int = NULL, @vi_DestWarehouseID int = NULL
AS
BEGIN
    SELECT t.TOID, d.DetailID, t.TONumber, ISNULL(w.Warehouse, '') AS SourceWarehouse, ISNULL(t.ShipToName, '') AS ShipTo, t.Date, t.ReqDate,
        d.Quantity, d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Transfered, 0)
            - ISNULL((SELECT SUM(r.Quantity) FROM ICTransferOrderReservations r WHERE r.TOID = d.TOID AND r.TODetailID = d.DetailID), 0) AS QuantityAvailable,
        0 AS Locked
    FROM ICTransferOrders t
        INNER JOIN ICTransferOrderDetails d ON d.TOID = t.TOID
        LEFT JOIN ICWarehouses w ON w.WarehouseID = t.SourceWarehouseID
    WHERE d.ItemID = @vi_ItemID AND (ISNULL(@vi_DestWarehouseID, 0) <= 0 OR t.DestWarehouseID = @vi_DestWarehouseID)
        AND d.Quantity - ISNULL(d.Canceled, 0) - ISNULL(d.Transfered, 0) > 0
    ORDER BY t.Date, t.TONumber;
END
GO
