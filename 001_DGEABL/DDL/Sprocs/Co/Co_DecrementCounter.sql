-- Co_DecrementCounter: no code of this program calls this procedure.
GO
