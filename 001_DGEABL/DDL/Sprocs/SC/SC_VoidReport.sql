-- SC_VoidReport is not used by this code.
GO
