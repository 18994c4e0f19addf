-- The point of sale procedures are not used by this code.
GO
