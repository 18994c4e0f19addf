-- The Co constraints are not used by this code.
GO
