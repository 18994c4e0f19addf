-- The CM views are not used by this code.
GO
