-- rpt_ARCRDist is not used by this code.
GO
