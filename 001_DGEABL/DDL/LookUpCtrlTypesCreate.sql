-- The lookup control types are not used by this code.
GO
