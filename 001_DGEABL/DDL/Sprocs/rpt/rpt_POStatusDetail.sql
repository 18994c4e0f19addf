-- rpt_POStatusDetail is not used by this code.
GO
