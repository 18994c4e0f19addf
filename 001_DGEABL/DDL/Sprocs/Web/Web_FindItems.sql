-- Web_FindItems is not used by this code.
GO
