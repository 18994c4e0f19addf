-- rpt_ARFCDist is not used by this code.
GO
