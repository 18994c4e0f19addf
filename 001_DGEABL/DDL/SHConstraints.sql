-- The SH constraints are not used by this code.
GO
