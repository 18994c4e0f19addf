-- rpt_SCCBC is not used by this code.
GO
