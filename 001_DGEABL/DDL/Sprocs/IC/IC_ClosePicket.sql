CREATE PROCEDURE IC_ClosePicket @vs_UserID varchar(50), @vi_PicketID int, @vs_Status varchar(2)
AS
BEGIN
    UPDATE ICPickets SET Status = @vs_Status, UpdatorID = @vs_UserID, LastUpdate = GETDATE() WHERE PicketID = @vi_PicketID;
    -- a voided picket gives its order lines back
    IF @vs_Status = 'C'
    BEGIN
        UPDATE ICTransferOrderDetails SET Picketed = 0 WHERE TOID IN (SELECT TOID FROM ICTransferOrders WHERE PicketID = @vi_PicketID);
    END
    UPDATE ICTransferOrders SET PicketID = NULL WHERE PicketID = @vi_PicketID;
END
GO
