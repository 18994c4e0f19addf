-- The MT triggers are not used by this code.
GO
