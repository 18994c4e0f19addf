-- The AP views are not used by this code.
GO
