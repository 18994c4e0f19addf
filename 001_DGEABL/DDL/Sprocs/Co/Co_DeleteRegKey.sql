-- Co_DeleteRegKey: no code of this program calls this procedure.
GO
