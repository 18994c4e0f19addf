-- The list types are not used by this code.
GO
