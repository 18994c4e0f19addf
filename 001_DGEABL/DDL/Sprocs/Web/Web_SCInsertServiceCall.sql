-- Web_SCInsertServiceCall is not used by this code.
GO
