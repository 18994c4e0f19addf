-- rpt_ARCRJournal is not used by this code.
GO
