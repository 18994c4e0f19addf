-- rpt_ICCostAdjDist is not used by this code.
GO
