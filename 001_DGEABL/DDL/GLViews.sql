-- The GL views are not used by this code.
GO
