-- The AR views are not used by this code.
GO
