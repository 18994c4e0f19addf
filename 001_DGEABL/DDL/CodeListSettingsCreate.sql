-- The code list settings are not used by this code.
GO
