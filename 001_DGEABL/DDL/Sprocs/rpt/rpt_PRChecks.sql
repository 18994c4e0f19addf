-- rpt_PRChecks is not used by this code.
GO
