-- rpt_Configuration is not used by this code.
GO
