-- The SO triggers are not used by this code.
GO
