-- rpt_AROpenReceipt is not used by this code.
GO
