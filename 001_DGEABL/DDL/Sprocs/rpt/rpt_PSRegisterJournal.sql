-- rpt_PSRegisterJournal is not used by this code.
GO
