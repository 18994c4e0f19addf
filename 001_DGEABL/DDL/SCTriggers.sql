-- The SC triggers are not used by this code.
GO
