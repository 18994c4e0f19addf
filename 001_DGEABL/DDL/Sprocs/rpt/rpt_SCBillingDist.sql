-- rpt_SCBillingDist is not used by this code.
GO
