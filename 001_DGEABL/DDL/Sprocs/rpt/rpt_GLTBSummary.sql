-- rpt_GLTBSummary is not used by this code.
GO
