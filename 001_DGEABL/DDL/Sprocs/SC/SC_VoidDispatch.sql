CREATE PROCEDURE SC_VoidDispatch @vs_UserID varchar(50), @vi_TechnicianID int, @vb_AllTechsOnCall bit = 0
AS
BEGIN
    DECLARE @CallID int;
    -- the technician's dispatches end; labor lines that never arrived go with them
    SET @CallID = (SELECT MIN(CallID) FROM SCDispatches WHERE TechnicianID = @vi_TechnicianID);
    WHILE @CallID IS NOT NULL
    BEGIN
        DELETE FROM SCQReportLabors WHERE ArrivalDate IS NULL AND ReportLaborID IN (SELECT ReportLaborID FROM SCDispatches
            WHERE CallID = @CallID AND (@vb_AllTechsOnCall = 1 OR TechnicianID = @vi_TechnicianID));
        DELETE FROM SCDispatches WHERE CallID = @CallID AND (@vb_AllTechsOnCall = 1 OR TechnicianID = @vi_TechnicianID);
        IF NOT EXISTS (SELECT 1 FROM SCDispatches WHERE CallID = @CallID)
            UPDATE SCCalls SET Status = 'P', UpdatorID = @vs_UserID, LastUpdate = GETDATE() WHERE CallID = @CallID AND Status = 'D';
        SET @CallID = (SELECT MIN(CallID) FROM SCDispatches WHERE TechnicianID = @vi_TechnicianID AND CallID > @CallID);
    END
END
GO
