-- The SO report data is not used by this code.
GO
