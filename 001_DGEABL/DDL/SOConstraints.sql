-- The SO constraints are not used by this code.
GO
