-- rpt_CMContactbyCategory is not used by this code.
GO
