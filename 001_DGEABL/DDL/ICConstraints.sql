-- The IC constraints are not used by this code.
GO
