-- rpt_ICMfgDist is not used by this code.
GO
