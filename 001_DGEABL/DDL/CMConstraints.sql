-- The CM constraints are not used by this code.
GO
