-- Web_Session is not used by this code.
GO
