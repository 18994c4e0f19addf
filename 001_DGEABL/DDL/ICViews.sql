-- The IC views are not used by this code.
GO
