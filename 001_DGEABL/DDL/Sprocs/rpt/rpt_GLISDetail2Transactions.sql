-- rpt_GLISDetail2Transactions is not used by this code.
GO
