CREATE PROCEDURE IC_OpenPicket @vs_UserID varchar(50), @vs_PicketNumber varchar(15), @vi_TOID int, @vi_WarehouseID int, @vs_Batch varchar(15),
    @vd_Date datetime, @ri_PicketID int = NULL OUTPUT
AS
BEGIN
    INSERT INTO ICPickets (PicketNumber, TOID, WarehouseID, Batch, Date, Status, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_PicketNumber, @vi_TOID, @vi_WarehouseID, @vs_Batch, @vd_Date, 'O', @vs_UserID, @vs_UserID, GETDATE(), GETDATE());
    SET @ri_PicketID = SCOPE_IDENTITY();
    UPDATE ICTransferOrders SET PicketID = @ri_PicketID WHERE TOID = @vi_TOID;
    -- what is still open on the order is now on the picket
    UPDATE ICTransferOrderDetails SET Picketed = Quantity - ISNULL(Transfered, 0) - ISNULL(Canceled, 0) WHERE TOID = @vi_TOID;
    RETURN @ri_PicketID;
END
GO
