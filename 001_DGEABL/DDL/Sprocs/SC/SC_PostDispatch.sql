CREATE PROCEDURE SC_PostDispatch @vs_UserID varchar(50), @vi_TechnicianID int, @vi_CallID int, @vd_Date datetime, @ri_ReportLaborID int = NULL OUTPUT
AS
BEGIN
    DECLARE @CallTechID int;
    SELECT @CallTechID = TechnicianID FROM SCCalls WHERE CallID = @vi_CallID;
    -- the dispatched technician gets a labor line on the call's working report
    IF NOT EXISTS (SELECT 1 FROM CoCounters WHERE TableName = 'SCQReportLabors' AND ColumnName = 'ReportLaborID')
        INSERT INTO CoCounters (TableName, ColumnName, Counter) SELECT 'SCQReportLabors', 'ReportLaborID', ISNULL(MAX(ReportLaborID),
        0) FROM SCQReportLabors;
    EXEC Co_GetCounter @vs_TableName = 'SCQReportLabors', @vs_ColumnName = 'ReportLaborID', @vi_Counter = @ri_ReportLaborID OUTPUT;
    INSERT INTO SCQReportLabors (ReportLaborID, CallID, TechnicianID, Assist, DispatchDate, Dispatcher, Responded, CreatorID, UpdatorID, LastUpdate)
    VALUES (@ri_ReportLaborID, @vi_CallID, @vi_TechnicianID,
        CASE WHEN @CallTechID IS NULL OR @CallTechID = @vi_TechnicianID THEN 0 ELSE 1 END, @vd_Date, @vs_UserID, 0, @vs_UserID, @vs_UserID,
        GETDATE());
    INSERT INTO SCDispatches (CallID, TechnicianID, ReportLaborID, Date, CreatorID)
    VALUES (@vi_CallID, @vi_TechnicianID, @ri_ReportLaborID, @vd_Date, @vs_UserID);
    IF NOT EXISTS (SELECT 1 FROM SCCallTechnicians WHERE CallID = @vi_CallID AND TechnicianID = @vi_TechnicianID)
    BEGIN
        INSERT INTO SCCallTechnicians (CallID, TechnicianID, Assist, CreatorID, UpdatorID)
        VALUES (@vi_CallID, @vi_TechnicianID, CASE WHEN @CallTechID IS NULL OR @CallTechID = @vi_TechnicianID THEN 0 ELSE 1 END, @vs_UserID,
        @vs_UserID);
    END
    UPDATE SCCalls SET Status = 'D', TechnicianID = ISNULL(TechnicianID, @vi_TechnicianID), UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE CallID = @vi_CallID;
END
GO
