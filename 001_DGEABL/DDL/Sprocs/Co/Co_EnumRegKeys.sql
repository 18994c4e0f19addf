-- Co_EnumRegKeys: no code of this program calls this procedure.
GO
