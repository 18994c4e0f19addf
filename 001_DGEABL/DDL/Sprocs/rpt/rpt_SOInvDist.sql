-- rpt_SOInvDist is not used by this code.
GO
