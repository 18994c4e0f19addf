-- rpt_CBJournal is not used by this code.
GO
