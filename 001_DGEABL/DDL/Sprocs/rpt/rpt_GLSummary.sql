-- rpt_GLSummary is not used by this code.
GO
