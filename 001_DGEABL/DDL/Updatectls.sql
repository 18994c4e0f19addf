-- The control updates are not used by this code.
GO
