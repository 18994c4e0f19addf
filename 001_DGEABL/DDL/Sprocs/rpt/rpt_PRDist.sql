-- rpt_PRDist is not used by this code.
GO
