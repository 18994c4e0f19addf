-- rpt_ICBillOfMaterials is not used by this code.
GO
