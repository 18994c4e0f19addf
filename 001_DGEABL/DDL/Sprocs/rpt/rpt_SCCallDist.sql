-- rpt_SCCallDist is not used by this code.
GO
