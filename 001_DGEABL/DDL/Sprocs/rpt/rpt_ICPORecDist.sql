-- rpt_ICPORecDist is not used by this code.
GO
