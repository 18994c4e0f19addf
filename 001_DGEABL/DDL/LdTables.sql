-- The data loader tables are not used by this code.
GO
