-- rpt_APCashRequirements is not used by this code.
GO
