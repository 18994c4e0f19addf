-- rpt_ICPriceList is not used by this code.
GO
