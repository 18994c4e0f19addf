-- rpt_CBDist is not used by this code.
GO
