-- The SC constraints are not used by this code.
GO
