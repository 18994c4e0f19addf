CREATE PROCEDURE SO_OpenPicket @vs_UserID varchar(50), @vs_PicketNumber varchar(15), @vi_SOID int, @vi_WarehouseID int, @vs_Batch varchar(15),
    @vd_Date datetime, @ri_PicketID int = NULL OUTPUT
AS
BEGIN
    INSERT INTO SOPickets (PicketNumber, SOID, WarehouseID, Batch, Date, Status, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_PicketNumber, @vi_SOID, @vi_WarehouseID, @vs_Batch, @vd_Date, 'O', @vs_UserID, @vs_UserID, GETDATE(), GETDATE());
    SET @ri_PicketID = SCOPE_IDENTITY();
    -- the open lines of the order in that warehouse are on the picket
    UPDATE SOOrderDetailBins SET PicketID = @ri_PicketID
    WHERE SOID = @vi_SOID AND (@vi_WarehouseID IS NULL OR WarehouseID = @vi_WarehouseID)
        AND Quantity - ISNULL(Canceled, 0) - ISNULL(Shipped, 0) - ISNULL(BackOrdered, 0) > 0;
    RETURN @ri_PicketID;
END
GO
