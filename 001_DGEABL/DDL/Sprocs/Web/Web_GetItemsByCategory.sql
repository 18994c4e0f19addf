-- Web_GetItemsByCategory is not used by this code.
GO
