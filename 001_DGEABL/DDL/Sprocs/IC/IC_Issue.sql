-- IC_Issue is not used by this code.
GO
