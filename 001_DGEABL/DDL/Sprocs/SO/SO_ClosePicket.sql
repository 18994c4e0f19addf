CREATE PROCEDURE SO_ClosePicket @vs_UserID varchar(50), @vi_PicketID int, @vs_Status varchar(2)
AS
BEGIN
    UPDATE SOPickets SET Status = @vs_Status, UpdatorID = @vs_UserID, LastUpdate = GETDATE() WHERE PicketID = @vi_PicketID;
    UPDATE SOOrderDetailBins SET PicketID = NULL WHERE PicketID = @vi_PicketID;
END
GO
