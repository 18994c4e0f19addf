-- rpt_BOM is not used by this code.
GO
