-- The IC triggers are not used by this code.
GO
