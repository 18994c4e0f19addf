-- rpt_POQuote is not used by this code.
GO
