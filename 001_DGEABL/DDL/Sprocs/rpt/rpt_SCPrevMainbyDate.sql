-- rpt_SCPrevMainbyDate is not used by this code.
GO
