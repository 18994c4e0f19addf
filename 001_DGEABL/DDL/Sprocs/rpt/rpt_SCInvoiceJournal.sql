-- rpt_SCInvoiceJournal is not used by this code.
GO
