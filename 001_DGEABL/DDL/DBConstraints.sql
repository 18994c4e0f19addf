-- The DB constraints are not used by this code.
GO
