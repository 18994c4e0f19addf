-- rpt_APCDDist is not used by this code.
GO
