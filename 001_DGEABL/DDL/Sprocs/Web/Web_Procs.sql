-- Web_Procs is not used by this code.
GO
