-- rpt_APVendorSummary is not used by this code.
GO
