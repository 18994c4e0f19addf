-- rpt_PSReceiptReceipt is not used by this code.
GO
