-- Web_ARAging is not used by this code.
GO
