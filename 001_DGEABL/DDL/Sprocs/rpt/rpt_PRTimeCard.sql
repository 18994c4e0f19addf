-- rpt_PRTimeCard is not used by this code.
GO
