-- The AP constraints are not used by this code.
GO
