-- The CB constraints are not used by this code.
GO
