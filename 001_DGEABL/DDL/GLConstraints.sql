-- The GL constraints are not used by this code.
GO
