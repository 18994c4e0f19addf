-- rpt_ICItemTransHistory is not used by this code.
GO
