-- The PS constraints are not used by this code.
GO
