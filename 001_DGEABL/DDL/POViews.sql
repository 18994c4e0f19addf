-- The PO views are not used by this code.
GO
