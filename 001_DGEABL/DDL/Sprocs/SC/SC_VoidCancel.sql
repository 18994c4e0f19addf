CREATE PROCEDURE SC_VoidCancel @vs_UserID varchar(50), @vi_CallID int
AS
BEGIN
    UPDATE SCCalls SET Status = 'P', CancelCodeID = NULL, CloseDate = NULL, CancelReason = NULL, UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE CallID = @vi_CallID AND Status = 'X';
END
GO
