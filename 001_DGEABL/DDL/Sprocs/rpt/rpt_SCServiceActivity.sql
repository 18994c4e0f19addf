-- rpt_SCServiceActivity is not used by this code.
GO
