-- rpt_SCCallExport is not used by this code.
GO
