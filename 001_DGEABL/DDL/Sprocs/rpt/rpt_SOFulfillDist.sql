-- rpt_SOFulfillDist is not used by this code.
GO
