-- rpt_GLBSDetail is not used by this code.
GO
