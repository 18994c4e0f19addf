-- rpt_SCPartsUsage is not used by this code.
GO
