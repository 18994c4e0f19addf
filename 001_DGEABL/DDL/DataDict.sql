-- The data dictionary is not used by this code.
GO
