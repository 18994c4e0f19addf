-- rpt_GLAllDetail is not used by this code.
GO
