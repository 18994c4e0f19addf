-- The web customer users table is not used by this code.
GO
