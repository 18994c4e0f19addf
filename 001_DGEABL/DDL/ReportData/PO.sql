-- The PO report data is not used by this code.
GO
