-- Co_GetRegParentID: no code of this program calls this procedure.
GO
