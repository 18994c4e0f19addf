-- rpt_SCCall is not used by this code.
GO
