CREATE PROCEDURE SC_DeleteFromSCQReports @li_ReportBillGroupID int
AS
BEGIN
    DELETE FROM SCQReportLabors WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID);
    DELETE FROM SCQReportMaterialBins WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID);
    DELETE FROM SCQReportMaterials WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID);
    DELETE FROM SCQReports WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @li_ReportBillGroupID);
END
GO
