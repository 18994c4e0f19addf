-- Co_TimeValue: no code of this program calls this procedure.
GO
