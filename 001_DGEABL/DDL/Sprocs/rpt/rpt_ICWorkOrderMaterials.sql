-- rpt_ICWorkOrderMaterials is not used by this code.
GO
