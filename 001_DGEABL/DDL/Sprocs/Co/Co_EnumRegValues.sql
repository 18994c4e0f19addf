-- Co_EnumRegValues: no code of this program calls this procedure.
GO
