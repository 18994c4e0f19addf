-- rpt_PSReceipts is not used by this code.
GO
