-- The data loader data is not used by this code.
GO
