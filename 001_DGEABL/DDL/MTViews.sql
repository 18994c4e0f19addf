-- The MT views are not used by this code.
GO
