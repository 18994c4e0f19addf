-- rpt_ICInvDist is not used by this code.
GO
