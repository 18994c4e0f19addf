-- rpt_ICItemSalesDetail is not used by this code.
GO
