-- The data loader views are not used by this code.
GO
