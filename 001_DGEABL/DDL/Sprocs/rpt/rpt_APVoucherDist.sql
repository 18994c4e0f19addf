-- rpt_APVoucherDist is not used by this code.
GO
