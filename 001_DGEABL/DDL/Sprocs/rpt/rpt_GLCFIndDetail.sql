-- rpt_GLCFIndDetail is not used by this code.
GO
