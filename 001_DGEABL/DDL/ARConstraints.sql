-- The AR constraints are not used by this code.
GO
