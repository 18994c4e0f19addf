-- No system code rows are read by this code.
GO
