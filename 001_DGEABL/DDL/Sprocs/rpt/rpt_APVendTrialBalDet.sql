-- rpt_APVendTrialBalDet is not used by this code.
GO
