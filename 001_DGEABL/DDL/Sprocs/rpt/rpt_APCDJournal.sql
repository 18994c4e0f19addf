-- rpt_APCDJournal is not used by this code.
GO
