-- The MT constraints are not used by this code.
GO
