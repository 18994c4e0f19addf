-- Co_DateValue: no code of this program calls this procedure.
GO
