-- The SO views are not used by this code.
GO
