-- The PR constraints are not used by this code.
GO
