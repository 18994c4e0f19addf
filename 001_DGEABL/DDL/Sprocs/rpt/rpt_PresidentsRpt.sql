-- rpt_PresidentsRpt is not used by this code.
GO
