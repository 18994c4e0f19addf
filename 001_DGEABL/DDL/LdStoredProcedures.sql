-- The data loader procedures are not used by this code.
GO
