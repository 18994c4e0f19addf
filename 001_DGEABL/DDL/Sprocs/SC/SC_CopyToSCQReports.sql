CREATE PROCEDURE SC_CopyToSCQReports @vs_UserID varchar(50), @li_ReportBillGroupID int, @vb_TempMove bit = 1
AS
BEGIN
    -- the posted reports of the bill group come back into the working tables, where they can be changed
    DELETE FROM SCQReports WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID);
    INSERT INTO SCQReports (BillCodeID, ContractID, BSABillForServices, BSALaborDiscount, BSAMaterialsDiscount, ResponseHours, CallID, ReportNumber,
        Date, SalesRepID, MeterDate, MeterDisplay, MeterActual, MeterOverride, CopyCredits, IncompleteDescription, IncompleteCodeID, RepairHours,
        TravelHours, DownHours, NetResolutionHours, CloseDate, OpenDate, TravelBase, TravelRate, MileageRate, UseBurdenRate, TravelCostPerHour,
        TravelCostPerMile, MiscDescription, MiscAmount, MiscEarnedAmount, UseStandardAdjustment, TaxCodeID, LaborAmount, MaterialAmount,
        TravelAmount, TaxAmount, PreventativeMaintenance, DelayCodeID, UpdatorID, CreatorID, MiscTaxFlagID, MiscTaxFlag, TravelTaxFlagID,
        TravelTaxFlag)
    SELECT BillCodeID, ContractID, BSABillForServices, BSALaborDiscount, BSAMaterialsDiscount, ResponseHours, CallID, ReportNumber, Date, SalesRepID,
        MeterDate, MeterDisplay, MeterActual, MeterOverride, CopyCredits, IncompleteDescription, IncompleteCodeID, RepairHours, TravelHours,
        DownHours, NetResolutionHours, CloseDate, OpenDate, TravelBase, TravelRate, MileageRate, UseBurdenRate, TravelCostPerHour, TravelCostPerMile,
        MiscDescription, MiscAmount, MiscEarnedAmount, UseStandardAdjustment, TaxCodeID, LaborAmount, MaterialAmount, TravelAmount, TaxAmount,
        PreventativeMaintenance, DelayCodeID, UpdatorID, CreatorID, MiscTaxFlagID, MiscTaxFlag, TravelTaxFlagID,
        TravelTaxFlag FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID;
    DELETE FROM SCQReportLabors WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID)
        AND ReportLaborID IN (SELECT ReportLaborID FROM SCReportLabors WHERE ReportID IN (SELECT ReportID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID));
    INSERT INTO SCQReportLabors (ReportLaborID, ArrivalDate, Responded, DispatchDate, DepartureDate, CallID, TechnicianID, Assist, TravelHours,
        BeginOdometer, EndOdometer, Rollover, Mileage, BillableMileage, LaborHours, LaborRate, ActualHours, InterruptHours, OvertimeHours,
        OvertimeRate, BurdenRate, TaxFlagID, TaxFlag, ActivityCodeID, Amount, Remarks, Notes, LaborGroupID, UpdatorID, CreatorID, ReportID)
    SELECT l.ReportLaborID, l.ArrivalDate, l.Responded, l.DispatchDate, l.DepartureDate, l.CallID, l.TechnicianID, l.Assist, l.TravelHours,
        l.BeginOdometer, l.EndOdometer, l.Rollover, l.Mileage, l.BillableMileage, l.LaborHours, l.LaborRate, l.ActualHours, l.InterruptHours,
        l.OvertimeHours, l.OvertimeRate, l.BurdenRate, l.TaxFlagID, l.TaxFlag, l.ActivityCodeID, l.Amount, l.Remarks, l.Notes, l.LaborGroupID,
        l.UpdatorID, l.CreatorID, l.ReportID FROM SCReportLabors l
    WHERE l.ReportID IN (SELECT ReportID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID)
        AND l.ReportLaborID NOT IN (SELECT ReportLaborID FROM SCQReportLabors);
END
GO
