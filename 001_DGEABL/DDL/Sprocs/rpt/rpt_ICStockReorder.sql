-- rpt_ICStockReorder is not used by this code.
GO
