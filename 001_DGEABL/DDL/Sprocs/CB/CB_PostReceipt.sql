-- CB_PostReceipt is not used by this code.
GO
