-- The PO constraints are not used by this code.
GO
