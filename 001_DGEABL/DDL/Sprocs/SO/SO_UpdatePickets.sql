-- SO_UpdatePickets is not used by this code.
GO
