-- rpt_POVoucherDist is not used by this code.
GO
