-- rpt_ICTransferHistory is not used by this code.
GO
