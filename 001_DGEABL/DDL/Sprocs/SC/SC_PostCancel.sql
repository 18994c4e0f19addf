CREATE PROCEDURE SC_PostCancel @vs_UserID varchar(50), @vi_CallID int, @vi_CancelCodeID int, @vd_CancelDate datetime, @vs_Comments varchar(512) = NULL
AS
BEGIN
    DELETE FROM SCQReportLabors WHERE ArrivalDate IS NULL AND ReportLaborID IN (SELECT ReportLaborID FROM SCDispatches WHERE CallID = @vi_CallID);
    DELETE FROM SCDispatches WHERE CallID = @vi_CallID;
    UPDATE SCCalls SET Status = 'X', CancelCodeID = @vi_CancelCodeID, CloseDate = @vd_CancelDate, CancelReason = @vs_Comments,
        UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE CallID = @vi_CallID;
END
GO
