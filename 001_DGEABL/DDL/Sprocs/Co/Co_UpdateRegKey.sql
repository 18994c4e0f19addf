-- Co_UpdateRegKey: no code of this program calls this procedure.
GO
