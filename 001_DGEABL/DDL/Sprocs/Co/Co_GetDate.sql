-- Co_GetDate: no code of this program calls this procedure.
GO
