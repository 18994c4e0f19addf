-- rpt_ICItemSalesSummary is not used by this code.
GO
