-- The Sh views are not used by this code.
GO
