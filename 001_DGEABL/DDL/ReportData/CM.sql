-- The CM report data is not used by this code.
GO
