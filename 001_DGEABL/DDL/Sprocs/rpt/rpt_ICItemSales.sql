-- rpt_ICItemSales is not used by this code.
GO
