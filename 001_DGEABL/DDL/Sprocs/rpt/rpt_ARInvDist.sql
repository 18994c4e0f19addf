-- rpt_ARInvDist is not used by this code.
GO
